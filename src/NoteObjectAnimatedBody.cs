using UnityEngine;

public class NoteObjectAnimatedBody : MonoBehaviour
{
    #region Eye references
    [SerializeField]
    private SpriteRenderer addictiveRightEye1;
    
    [SerializeField]
    private SpriteRenderer addictiveRightEye2;
    
    [SerializeField]
    private SpriteRenderer addictiveRightEye3;
    
    [SerializeField]
    private SpriteRenderer addictiveRightEye4;
    
    [SerializeField]
    private SpriteRenderer addictiveLeftEye1;
    
    [SerializeField]
    private SpriteRenderer addictiveLeftEye2;
    
    [SerializeField]
    private SpriteRenderer addictiveLeftEye3;
    
    [SerializeField]
    private SpriteRenderer addictiveLeftEye4;
    
    [SerializeField]
    private SpriteRenderer eyeBody;
    #endregion

    private Animator animator;

    /// <summary>
    /// Scale of note animation.
    /// </summary>
    private const float animationScale = 0.1953125f;
    
    private void Awake()
    {
        // Animator must be on this GameObject, and Awake must run before ChangeAnimatorState.
        animator = GetComponent<Animator>();
    }

    public void ChangeAnimatorState()
    {
        // "StateIndex" must match an integer parameter in the Animator controller.
        animator.SetInteger("StateIndex", 11);
    }

    /// <summary>
    /// Set the color of the note object.
    /// </summary>
    /// <param name="note">Note which the note object represents.</param>
    /// <param name="isRhythmicNote">`true` is the note is an
    /// unpitched (rhythmic) note.</param>
    public void Skin(Note note, bool isRhythmicNote)
    {
        // Pitch is checked after the rhythmic flag so that notes with no pitch also take the fixed
        // rhythm colour and Pitch.Step is never read from null.
        Color color = isRhythmicNote || note.Pitch == null
            ? SheetSkinner.RhythmicNoteColor
            // user's color
            : UserSettings.Active.GetActiveNoteColor(note.Pitch.Step);

        eyeBody.color = color;

        addictiveRightEye1.color = color;
        addictiveRightEye2.color = color;
        addictiveRightEye3.color = color;
        addictiveRightEye4.color = color;

        addictiveLeftEye1.color = color;
        addictiveLeftEye2.color = color;
        addictiveLeftEye3.color = color;
        addictiveLeftEye4.color = color;
    }

    /// <summary>
    /// Invert visuals on the horizontal axis.
    /// Used for Addictive sprites.
    /// </summary>
    /// <param name="isInverted">`true` to invert the GameObject.
    /// `false` for normal (no inversion).</param>
    public void SetInvertedNoteFace(bool isInverted)
    {
        // isInverted -> -1 | !isInverted ->  1 (normal)
        int flip = isInverted ? -1 : 1;
        // Only the x sign flips, so inverting gives (-0.1953125, 0.1953125, 1) and normal gives
        // (0.1953125, 0.1953125, 1), replacing any scale set elsewhere.
        var center = new Vector3(animationScale * flip, animationScale, 1f);
        var additiveTransform = base.transform;
        additiveTransform.localScale = center;
    }
}
