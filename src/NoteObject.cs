using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A sheet note, rest or chord head. Parts are taken from ScorePools and must be handed back
/// through DestroyNote, which also resets any state that a reused instance would otherwise carry
/// over.
/// </summary>
[SelectionBase]
public class NoteObject : ClickableSheetElement
  {
    [NonSerialized] public SheetSkinType SkinType = SheetSkinType.Small;
    [NonSerialized] public Note Note;
    public GlobalNoteIndex NoteIndex;
    /// <summary>
    /// Cached in Awake so per-frame code avoids the base transform property lookup.
    /// </summary>
    [NonSerialized] public Transform transform;

    [SerializeField] public Transform BodyTransform;
    [SerializeField] public Transform EyesTransform;
    [SerializeField] public Transform TailTransform;
    [SerializeField] public Transform TailTopTransform;

    [SerializeField] private SpriteRenderer bodyRenderer;
    [SerializeField] private SpriteRenderer eyesRenderer;
    [SerializeField] private SpriteRenderer tailRenderer;
    [SerializeField] private SpriteRenderer tailTopRenderer;
    [SerializeField] public BoxCollider2D ColliderObj;

    [NonSerialized] public NoteObjectAnimatedBody AnimatedBody;
    [NonSerialized] public DecoratorObject Dot;
    [NonSerialized] public Transform Tuplet;
    [NonSerialized] public List<Transform> LinesBehind;
    [NonSerialized] public List<BeamObject> Beams;
    [NonSerialized] public DecoratorObject Alter;
    [NonSerialized] public List<DecoratorObject> Ties;
    [NonSerialized] public List<DecoratorObject> Slurs;
    [NonSerialized] public List<NoteObject> ChordNoteObjects;
    [NonSerialized] public List<SpriteRenderer> RestQuaverTopRenderers;
    [NonSerialized] public bool IsInverted;

    /// <summary>
    /// Values DestroyNote restores on the tail after inversion has flipped its scale sign and moved
    /// it in X.
    /// </summary>
    private static readonly Vector3 defaultTailScale = new Vector3(4f, 4f, 1.0f);
    private static readonly Vector3 defaultTailPosition = new Vector3(0.38f, 2f, 0.0f);

    /// <summary>
    /// The tail top sprite is about two thirds of the full tail height, so tail scales are divided
    /// by this. For example, a height of 4 becomes a scale of about 6.
    /// </summary>
    public const float TailTopInPercentage = 0.665f;
    public const float TailDefaultHeight = 4;

    /// <summary>
    /// Share of a chord note's width used to push a second-apart note to the other side of the
    /// stem.
    /// </summary>
    public const float PercentageOfChordNoteBodyUsedToMoveToOtherSideOfStem = 0.85f;
    public const float DefaultColliderSize = 4f;

    /// <summary>
    /// Shared scratch buffer for SortChord. It only grows, and it is not safe for concurrent sorts.
    /// </summary>
    private static int[] sortCache = null;

    public bool IsChord
    {
      // A note is a chord head only when its data carries chord notes. Members of a chord have no
      // ChordNotes themselves.
      get { return Note.ChordNotes != null && Note.ChordNotes.Count > 0; }
    }

    public bool IsNoteInChord
    {
      // IndexInChord is -1 for anything that is not a member of a chord.
      get { return NoteIndex.IndexInChord != -1; }
    }


    void Awake()
    {
      transform = base.transform;
    }


    /// <summary>
    /// Returns this object and everything attached to it to the pools. A chord head recurses into
    /// its members and goes to the ChordNotes pool. A rest has no tail and goes to the Rests pool.
    /// Any other note is reset to its upright, static-face state and goes to Notes.
    /// </summary>
    public void DestroyNote()
    {
      Note = null;

      if (Tuplet != null)
      {
        ScorePools.Tuplets.AddWithoutDeactivating(Tuplet.GetComponent<TupletObject>());
        Tuplet = null;
      }

      // Only slurs live on the chord head. Ties, beams, dots and accidentals are released by each
      // member's own recursive call.
      if (ChordNoteObjects != null && ChordNoteObjects.Count > 0)
      {
        // destroying chord notes
        if (Slurs != null)
        {
          int slurCount = Slurs.Count;
          for (int j = 0; j < slurCount; ++j)
            ScorePools.Slurs.AddWithoutDeactivating(Slurs[j]);
          Slurs = null;
        }

        int noteCount = ChordNoteObjects.Count;
        for (int i = 0; i < noteCount; ++i)
        {
          var noteObject = ChordNoteObjects[i];

          // this write only does something when destroying head notes (notes which carry the chord data)
          if (!noteObject.gameObject.activeSelf)
            noteObject.gameObject.SetActive(true);

          // Member notes have no ChordNoteObjects, so this takes the else branch and never
          // recurses further.
          noteObject.DestroyNote();
        }
        ChordNoteObjects = null;
        IsInverted = false;

        ScorePools.ChordNotes.AddWithoutDeactivating(this);
      }
      else
      {
        if (RestQuaverTopRenderers != null)
        {
          foreach (SpriteRenderer restRenderer in RestQuaverTopRenderers)
          {
            restRenderer.sortingOrder = 0;
            ScorePools.RestQuaverTops.AddWithoutDeactivating(restRenderer.transform);
          }

          // Rests with quaver tops had their body reparented under a pooled holder. The body is
          // moved back under this object before the holder is pooled, or the body would travel
          // with the holder.
          Transform originalParent = BodyTransform.parent;
          BodyTransform.SetParent(transform, false);
          BodyTransform.SetLocalPositionY(0);
          ScorePools.RestQuaverTopsParents.AddWithoutDeactivating(originalParent);

          RestQuaverTopRenderers = null;
        }

        if (Dot != null)
        {
          ScorePools.Dots.AddWithoutDeactivating(Dot);
          Dot = null;
        }

        if (LinesBehind != null)
        {
          int lineCount = LinesBehind.Count;
          for (int i = 0; i < lineCount; ++i)
            ScorePools.LinesBehind.AddWithoutDeactivating(LinesBehind[i]);
          LinesBehind = null;
        }

        if (Beams != null)
        {
          int beamCount = Beams.Count;
          for (int i = 0; i < beamCount; ++i)
            ScorePools.Beams.AddWithoutDeactivating(Beams[i]);
          Beams = null;
        }

        DestroyAlter();

        DestroyTiesAndSlurs();

        // Rests have no tail, so they leave here before any of the tail and face reset below.
        if (TailTransform == null)
        {
          ScorePools.Rests.AddWithoutDeactivating(this);
          return;
        }

        // if inverted, need to go back to non-inverted state
        if (IsInverted)
        {
          // This has to run before the tail scale check below so that the flipped collider and
          // tail are reverted.
          setInvertedNote(false);
          IsInverted = false;
        }

        if (AnimatedBody != null)
        {
          BodyTransform.gameObject.SetActive(true);
          EyesTransform.gameObject.SetActive(false);
          ScorePools.AnimatedNotesBodies.AddWithoutDeactivating(AnimatedBody);
          AnimatedBody = null;
        }

        // tail scale might be messed up if inverted, fix that, but keep position different because sometimes i heavily rely on it
        if (TailTransform.localScale != defaultTailScale)
        {
          TailTransform.localScale = defaultTailScale;
          TailTransform.localPosition = defaultTailPosition;
        }

        if (!TailTransform.gameObject.activeSelf)
          TailTransform.gameObject.SetActive(true);

        TailTopTransform.localPosition = defaultTailPosition;
        if (!TailTopTransform.gameObject.activeSelf)
          TailTopTransform.gameObject.SetActive(true);

        ScorePools.Notes.AddWithoutDeactivating(this);
      }
    }

    public void DestroyAlter()
    {
      if (Alter != null)
      {
        switch (Alter.Type)
        {
          case DecoratorType.Flat:
            ScorePools.Flats.AddWithoutDeactivating(Alter);
            break;
          case DecoratorType.Natural:
            ScorePools.Naturals.AddWithoutDeactivating(Alter);
            break;
          case DecoratorType.Sharp:
            ScorePools.Sharps.AddWithoutDeactivating(Alter);
            break;
          default:
            // Only flats, naturals and sharps are pooled. Any other type fails loudly instead of
            // leaking the object.
            throw new System.Exception("Unknown alter value " + Alter.Type);
        }

        Alter = null;
      }
    }

    public void DestroyTiesAndSlurs()
    {
      if (Ties != null)
      {
        int tieCount = Ties.Count;
        for (int i = 0; i < tieCount; ++i)
          ScorePools.Ties.AddWithoutDeactivating(Ties[i]);
        Ties = null;
      }

      // this is also done under "destroy note"... this write is redundant eventually, but might be useful
      // to enhance robustness when calls to this method are added elsewhere
      if (Slurs != null)
      {
        int slurCount = Slurs.Count;
        for (int i = 0; i < slurCount; ++i)
          ScorePools.Slurs.AddWithoutDeactivating(Slurs[i]);
        Slurs = null;
      }
    }

    /// <summary>
    /// If isInverted is true (as in, tail on the left), the note closest to the tail tip is considered the last one.
    /// The first one otherwise.
    /// </summary>
    public NoteObject GetNoteClosestToTailTip()
    {
      // This assumes ChordNoteObjects is ordered as SortChord leaves it.
      return IsChord ? (IsInverted ? ChordNoteObjects.Last() : ChordNoteObjects[0]) : this;
    }

    /// <summary>
    /// If isInverted is true (as in, tail on the left), the note furthest to tail tip is considered the first one.
    /// The last one otherwise.
    /// </summary>
    public NoteObject GetNoteFarthestFromTailTip()
    {
      return IsChord ? (IsInverted ? ChordNoteObjects[0] : ChordNoteObjects.Last()) : this;
    }

    /// <summary>
    /// If sorting a non-inverted chord, the first element in ChordNoteObjects is the one closest to the tip of the tail,
    /// and the last element is the furthest away from the tip of the tail. If sorting an inverted chord, is
    /// the other way around - first element is the farthest away from the tip of the tail, and the last element
    /// is the closest to the tip.<br></br><br></br>
    /// This method sorting according to the pitch of the note. The one farthest away from the tip of the tail will always
    /// be the note of the lowest pitch in the chord, and the one closest the higher.<br></br><br></br>
    /// The method switches beams between the first and last element to guarantee the integrity of the sheet if the
    /// sorting switches the first and last position of the chord elements.
    /// </summary>
    public void SortChord()
    {
      // Remembers which note holds the stem end (the beamed note) before sorting, so that its
      // beams can follow the position if the order changes.
      NoteObject previousFirstNoteObj = IsInverted ? ChordNoteObjects[0] : ChordNoteObjects.Last();
      int chordNoteCount = Note.ChordNotes.Count;
      // Four extra slots are allocated so that slightly larger chords do not trigger a
      // reallocation.
      if (sortCache == null || sortCache.Length < chordNoteCount)
        sortCache = new int[chordNoteCount + 4];

      for (int i = 0; i < ChordNoteObjects.Count; ++i)
      {
        for (int j = 0; j < chordNoteCount; ++j)
          if (ChordNoteObjects[i].Note == Note.ChordNotes[j])
            sortCache[i] = j;
      }

      ChordNoteObjects.StableInsertionSort((a, b) => sortCache[a.NoteIndex.IndexInChord].CompareTo(sortCache[b.NoteIndex.IndexInChord]));

      if (IsInverted)
      {
        if (previousFirstNoteObj != ChordNoteObjects[0])
          SwitchBeamsBetweenChordNotes(0, ChordNoteObjects.IndexOf(previousFirstNoteObj));
      }
      else
        if (previousFirstNoteObj != ChordNoteObjects.Last())
          SwitchBeamsBetweenChordNotes(ChordNoteObjects.Count - 1, ChordNoteObjects.IndexOf(previousFirstNoteObj));
    }


    /// <summary>
    /// Restores the order by IndexInChord. The beam swap uses IndexInChord as the list index, which
    /// holds once the list is sorted by it.
    /// </summary>
    public void SortChordAccordingToNoteIndexes()
    {
      NoteObject previousFirstElement = IsInverted ? ChordNoteObjects[0] : ChordNoteObjects.Last();
      ChordNoteObjects.StableInsertionSort((a, b) => a.NoteIndex.IndexInChord.CompareTo(b.NoteIndex.IndexInChord));

      if (IsInverted)
      {
        if (previousFirstElement != ChordNoteObjects[0])
          SwitchBeamsBetweenChordNotes(0, previousFirstElement.NoteIndex.IndexInChord);
      }
      else
        if (previousFirstElement != ChordNoteObjects.Last())
          SwitchBeamsBetweenChordNotes(ChordNoteObjects.Count - 1, previousFirstElement.NoteIndex.IndexInChord);
    }


    /// <summary>
    /// returns 1 for non-chords, else number of notes in the chord object
    /// </summary>
    public int GetNoteObjectCount()
    {
      return IsChord ? ChordNoteObjects.Count : 1;
    }


    /// <summary>
    /// returns this for non-chords, else ChordNoteObjects[index]
    /// </summary>
    public NoteObject GetNoteObject(int index)
    {
      return IsChord ? ChordNoteObjects[index] : this;
    }

    /**
     * sets body, tails, facial features upside down if isInverted is true
     */
    public bool SetInverted(bool isInverted)
    {
      // Returns false when nothing changed, so callers can skip any relayout.
      if (IsInverted == isInverted)
        return false;

      if (IsChord)
      {
        foreach (var nObj in ChordNoteObjects)
          nObj.SetInverted(isInverted);
      }
      else
        setInvertedNote(isInverted);

      IsInverted = isInverted;
      return true;
    }

    private void setInvertedNote(bool isInverted)
    {
      if (AnimatedBody != null)
        AnimatedBody.SetInvertedNoteFace(isInverted);

      bodyRenderer.flipX = isInverted;
      eyesRenderer.flipX = isInverted;

      int mult = isInverted ? -1 : 1;

      Vector2 colliderOffset = ColliderObj.offset;
      // Abs keeps the collider sign-correct however many times this is toggled.
      colliderOffset.y = mult * Mathf.Abs(colliderOffset.y);
      ColliderObj.offset = colliderOffset;

      setupTailTransform(TailTransform, isInverted, mult);
      setupTailTransform(TailTopTransform, isInverted, mult);
    }

    private void setupTailTransform(Transform tail, bool isInverted, int mult)
    {
      // X is fixed at 0.38 upright and -1.22 inverted. Y is forced positive, and the flip is
      // carried by the negative scale Y instead.
      Vector3 tailPos = new Vector3(isInverted ? -1.22f : .38f, (mult * tail.localPosition.y), 0.0f);
      if (tailPos.y < 0)
        tailPos.y *= -1;

      Vector3 tailScale = tail.localScale;
      if (tailScale.y < 0)
        tailScale.y *= -1;

      tailScale.y *= mult;

      // transform position is changing in the "X" value... but if i were to change it, it would have changed in the editor
      // and would have alerted the future programmer that inversion also works this way
      tail.localPosition = tailPos;
      tail.localScale = tailScale;
    }

    public void ActOnBecameVisible()
    {
      ScoreSettings settings = ScoreSettings.Active;
      // Note colors replace the rhythmic skin, so the flag is negated.
      SetNoteFace(settings.UseNoteFaces, settings.UseNoteAnimations, !settings.UseNoteColors);
      ColliderObj.enabled = true;
    }

    public void ActOnBecameInvisible()
    {
      ColliderObj.enabled = false;
    }

    public void Skin(SheetSkinner skinner, SheetSkinType skinType, bool isRhythmicNote)
    {
      // SoftHighlightObject reads SkinType, so it is set on both chord heads and members.
      SkinType = skinType; // do this because the class SoftHighlightObject uses this information
      if (IsChord)
      {
        foreach (var note in ChordNoteObjects)
          note.Skin(skinner, skinType, isRhythmicNote);
      }
      else
      {
        if (Note.IsRest)
        {
          skinner.LoadRest(bodyRenderer, RestQuaverTopRenderers, Note.Length.Type);
        }
        else
        {
          skinner.LoadNote(Note, bodyRenderer, eyesRenderer, tailRenderer, tailTopRenderer, isRhythmicNote);
          if (AnimatedBody != null)
            AnimatedBody.Skin(Note, isRhythmicNote);
        }
      }
    }


    public void TiltNote(ref Quaternion rotation)
    {
      if (Note.IsRest)
        return;

      int chordNoteCount = GetNoteObjectCount();
      for (int i = 0; i < chordNoteCount; ++i)
      {
        var noteObj = GetNoteObject(i);
        if (noteObj.BodyTransform.rotation != rotation)
          noteObj.BodyTransform.rotation = rotation;
      }
    }


    public void SetNoteFace(bool isFaceActive, bool isAnimationActive, bool isRhythmicNote, bool forceNoteFace = false)
    {
      if (Note.IsRest)
        return;

      if (IsChord)
      {
        foreach (var note in ChordNoteObjects)
          note.SetNoteFace(isFaceActive, isAnimationActive, isRhythmicNote, forceNoteFace);
        return;
      }

      bool isNotLarge = SkinType != SheetSkinType.Large;
      // Faces are shown only on the Large skin, for quarter notes or shorter. Longer notes compare
      // greater than Quarter.
      bool isNoteTooBigForFace = Note.Length.Type > LengthType.Quarter, isThisAnimationActive;
      if (isFaceActive && !isNotLarge && !isNoteTooBigForFace)
        isThisAnimationActive = isAnimationActive;
      else
        isThisAnimationActive = false;

      // Objects on the Ignore Raycast layer keep their animated body (deactivated) instead of
      // recycling it, and get a raised sprite depth.
      int raycastLayer = LayerMask.NameToLayer("Ignore Raycast");
      if (AnimatedBody != null)
      {
        // should animations be active?
        if (isThisAnimationActive)
          AnimatedBody.gameObject.SetActive(true);
        else
        {
          // object is no longer visible, recycle it
          if (gameObject.layer != raycastLayer)
          {
            ScorePools.AnimatedNotesBodies.AddWithoutDeactivating(AnimatedBody);
            AnimatedBody = null;
          }
          else
            AnimatedBody.gameObject.SetActive(false);
        }
      }
      else
      {
        // does this object require an animation now?
        if (AnimatedBody == null && isThisAnimationActive && (bodyRenderer.isVisible || forceNoteFace))
        {
          AnimatedBody = ScorePools.AnimatedNotesBodies.GetWithoutActivating();
          AnimatedBody.transform.SetParent(BodyTransform, false);
          if (gameObject.layer == raycastLayer && AnimatedBody.gameObject.layer != raycastLayer)
          {
            AnimatedBody.transform.SetLayerRecursively(raycastLayer);
            FiguresInstantiator.IncreaseSpriteRenderersDepth(AnimatedBody);
          }
          AnimatedBody.SetInvertedNoteFace(IsInverted);
          AnimatedBody.Skin(Note, isRhythmicNote);
        }
      }

      bool isStaticFaceActive = isFaceActive && !isNotLarge && !isThisAnimationActive;
      EyesTransform.gameObject.SetActive(isStaticFaceActive);
      if (gameObject.layer == raycastLayer && EyesTransform.gameObject.layer != raycastLayer)
      {
        EyesTransform.gameObject.layer = raycastLayer;
        FiguresInstantiator.IncreaseSpriteRenderersDepth(EyesTransform);
      }
    }

    public void CalculateClosestAndFarthestNoteInChord(out NoteObject closestNoteObj, out NoteObject farthestNoteObj)
    {
      if (IsInverted)
      {
        closestNoteObj = ChordNoteObjects.Last();
        farthestNoteObj = ChordNoteObjects[0];
      }
      else
      {
        closestNoteObj = ChordNoteObjects[0];
        farthestNoteObj = ChordNoteObjects.Last();
      }
    }

    public float CalculateChordHeight(out NoteObject closestNoteObj, out NoteObject farthestNoteObj)
    {
      CalculateClosestAndFarthestNoteInChord(out closestNoteObj, out farthestNoteObj);
      // Gives the height in the farthest note's local units. The result is negative when inverted,
      // and ScaleChordTail relies on that sign.
      return (closestNoteObj.transform.localPosition.y - farthestNoteObj.transform.localPosition.y) / farthestNoteObj.transform.localScale.y;
    }

    /// <summary>
    /// Walks from the stem-end note toward the other end. A note one step from, or equal to, the
    /// previous one is moved across the stem. The flag is then cleared so that three consecutive
    /// seconds alternate sides.
    /// </summary>
    public void PositionChordNotes()
    {
      const float centeringFactor = PercentageOfChordNoteBodyUsedToMoveToOtherSideOfStem;

      int firstIndex, one, increment;
      if (IsInverted)
      {
        firstIndex = 0;
        one = ChordNoteObjects.Count;
        increment = 1;
      }
      else
      {
        firstIndex = ChordNoteObjects.Count - 1;
        one = -1;
        increment = -1;
      }

      int previousPitchStep = -1;
      for (int noteIndex = firstIndex; noteIndex != one; noteIndex += increment)
      {
        int pitchStep = ChordNoteObjects[noteIndex].Note.Pitch.ToTotalStep();

        // if the note is more or less equidistant from the closest note (either behind or in front) then offset it to the other side
        // of the note stem (we need a flag for that in case that happens more than once)
        if (previousPitchStep != -1 && (pitchStep == previousPitchStep || pitchStep == previousPitchStep - increment))
        {
          NoteObject noteObj = ChordNoteObjects[noteIndex];
          Vector3 ls = noteObj.transform.localScale;
          noteObj.transform.AddToLocalPositionX(-1 * increment * ls.x * centeringFactor * noteObj.BodyTransform.localScale.x);

          previousPitchStep = -1; // clear flag, i expect that we don't reach notes more than 1 step apart from each other in the same chord
        }
        else
          previousPitchStep = pitchStep;
      }
    }

    public void SwitchBeamsBetweenChordNotes(int firstIndex, int lastIndex)
    {
      NoteObject firstNote = ChordNoteObjects[firstIndex];
      NoteObject lastNote = ChordNoteObjects[lastIndex];
      // Beams are reparented along with the list so that their transforms follow the note that
      // owns them.
      var firstNoteBeams = firstNote.Beams;
      var lastNoteBeams = lastNote.Beams;
      firstNote.Beams = lastNoteBeams;
      if (lastNoteBeams != null)
      {
        for (int i = 0; i < lastNoteBeams.Count; ++i)
          lastNoteBeams[i].transform.SetParent(firstNote.transform, false);
      }

      lastNote.Beams = firstNoteBeams;
      if (firstNoteBeams != null)
      {
        for (int i = 0; i < firstNoteBeams.Count; ++i)
          firstNoteBeams[i].transform.SetParent(lastNote.transform, false);
      }
    }


    public void ScaleSimpleTail(float tailHeight, bool isTailTopEnabled = true)
    {
      float newScaleY = tailHeight;

      // normalizes the scale factor by 1 if it's 2/3. This is because the tail top sprite is 2/3 the height of the complete tail. If it's 3, the actual height of the factor is 4.
      newScaleY /= TailTopInPercentage;

      TailTransform.SetLocalScaleY(newScaleY);
      TailTransform.SetLocalPositionY(newScaleY / 2f);
      TailTopTransform.SetLocalPositionY(newScaleY / 2f);

      if (!TailTransform.gameObject.activeSelf)
        TailTransform.gameObject.SetActive(true);
      if (TailTopTransform.gameObject.activeSelf != isTailTopEnabled)
        TailTopTransform.gameObject.SetActive(isTailTopEnabled);
    }


    public Vector2 ScaleChordTail(float tailHeight, bool isTailTopEnabled = true)
    {
      NoteObject closestNoteObj, farthestNoteObj;
      var chordHeight = CalculateChordHeight(out closestNoteObj, out farthestNoteObj);
      // Only the farthest note draws the stem, so it must span the chord plus the tail.
      float realHeight = tailHeight + chordHeight;
      float newScaleY = realHeight;

      // normalizes the scale factor by 1 if it's 2/3. This is because the tail top sprite is 2/3 the height of the complete tail. If it's 3, the actual height of the factor is 4.
      newScaleY /= TailTopInPercentage;

      farthestNoteObj.TailTransform.SetLocalScaleY(newScaleY);
      farthestNoteObj.TailTransform.SetLocalPositionY(newScaleY / 2f);
      // Sign keeps the tail top on the correct side when the scale is negative for inverted
      // chords.
      farthestNoteObj.TailTopTransform.SetLocalPositionY(chordHeight + Mathf.Sign(newScaleY) * DefaultColliderSize / 2);

      float baseTailWidth = ChordNoteObjects[0].TailTransform.localScale.x;

      for (int j = 0; j < ChordNoteObjects.Count; ++j)
      {
        NoteObject noteObj = ChordNoteObjects[j];

        bool isTailActive = farthestNoteObj == noteObj;
        if (noteObj.TailTransform.gameObject.activeSelf != isTailActive)
          noteObj.TailTransform.gameObject.SetActive(isTailActive);

        bool isThisTailTopActive = isTailTopEnabled && isTailActive;
        if (noteObj.TailTopTransform.gameObject.activeSelf != isThisTailTopActive)
          noteObj.TailTopTransform.gameObject.SetActive(isThisTailTopActive);
      }

      // Width comes from the first note's tail. The height is returned as a magnitude for
      // SetUpChordCollider.
      return new Vector2(baseTailWidth, realHeight < 0 ? realHeight * -1 : realHeight);
    }

    public void SetUpSimpleNoteCollider(float tailHeight)
    {
      // Chord members and notes eighth or shorter use a square head-only collider. Otherwise the
      // collider is stretched along the tail and shifted so that it still covers the head.
      if (NoteIndex.IndexInChord != -1 || Note.Length.Type <= LengthType.Eighth)
      {
        ColliderObj.size = new Vector2(DefaultColliderSize, DefaultColliderSize);
        ColliderObj.offset = new Vector2(0, 0);
      }
      else
      {
        int mult = IsInverted ? -1 : 1;
        ColliderObj.size = new Vector2(TailTransform.localScale.x, tailHeight * mult + DefaultColliderSize);
        ColliderObj.offset = new Vector2(0, (ColliderObj.size.y - DefaultColliderSize) / 2 * mult);
      }
    }

    public void SetUpChordCollider(Vector2 tailScale)
    {
      Vector2 bottomNoteScale = ChordNoteObjects[0].transform.localScale;
      Vector2 size = Vector2.Scale(bottomNoteScale, tailScale);
      // 1.34 and 30 are fixed padding in local units, added so that the collider also covers the
      // note heads beyond the stem.
      size.y += 1.34f * bottomNoteScale.y + 30;
      ColliderObj.size = size;
      int mult = IsInverted ? 1 : -1;
      Vector2 offset = new Vector2(0, GetNoteFarthestFromTailTip().transform.localPosition.y - (size.y / 2 - 30) * mult);
      ColliderObj.offset = offset;
    }

    public void SetUpRestCollider()
    {
      if (RestQuaverTopRenderers != null)
      {
        Bounds spriteBounds = RestQuaverTopRenderers[0].sprite.bounds;
        float quaverScaleY = RestQuaverTopRenderers[0].transform.localScale.y;
        float incY = spriteBounds.max.y - spriteBounds.min.y;
        // Each extra quaver top adds 90% of its sprite height, so that overlaps are not counted
        // twice. The offset is half of the added height, so the bottom stays at the head.
        ColliderObj.size = new Vector2(DefaultColliderSize, DefaultColliderSize + (incY - incY * 0.1f) * (RestQuaverTopRenderers.Count - 1) * quaverScaleY);
        ColliderObj.offset = new Vector2(0, (incY - incY * 0.1f) * (RestQuaverTopRenderers.Count - 1) * quaverScaleY / 2);
      }
      else
      {
        // Doubles the body's scaled sprite bounds to give a generous hit area.
        ColliderObj.size = Vector2.Scale(BodyTransform.localScale, bodyRenderer.sprite.bounds.size) * 2;
        ColliderObj.offset = new Vector2(0, 0);
      }
    }


    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
      // Chord heads, rests and non-chord notes use the straight outline. Chord members keep the
      // sprite they already have.
      if (IsChord || Note.IsRest || NoteIndex.IndexInChord == -1)
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;

      // The inverse scale cancels this object's scale, so the outline is sized in parent units and
      // matches the collider.
      Vector3 thisScale = transform.localScale;
      thisScale.x = 1 / thisScale.x;
      thisScale.y = 1 / thisScale.y;
      highlight.transform.localScale = thisScale;
      var highlightColliderSize = ColliderObj.size;
      highlightColliderSize.x /= thisScale.x;
      highlightColliderSize.y /= thisScale.y;
      highlight.SpriteRenderer.size = highlightColliderSize;
      highlight.transform.localPosition = ColliderObj.offset;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
      return SheetActionsUtils.PointerHitType.SheetNote;
    }
  }
