/*
 * Drives a button whose sub-options panel opens by animating the panel's pivot and fading out its
 * close button. Init caches the panel's starting Y, layout data and close button, and subscribes
 * to screen and toolbar size changes. Those events rescale the panel to the button's width ratio
 * and, over a few frames, keep the panel horizontally aligned with the button. ShowSubOptions
 * builds the animation on first use and replays it afterwards, and HideSubOptions plays it
 * backwards. Subclasses change only the vertical pivot offset.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseExpandableOptionsButton : MonoBehaviour
{
    public RectTransform SubOptions;

    public Button Button;

    [System.NonSerialized]
    public RectTransform SubOptionsCloseButton;



    /// <summary>
    /// Editor-only hook that fills Button from the same GameObject whenever inspector values
    /// change.
    /// </summary>
    private void OnValidate() {
        Button = GetComponent<Button>();
    }

    private RectTransform thisRectTransform;
    private LayoutElement thisLayoutElement;
    private Sequence subOptionsAnimation;
    private bool isShowingSubOptions = false;
    private float startPositionY;
    private bool isInitialized = false;


    #region Unity methods

    private void Awake() {
        Init();
    }

    public void Init() {
        // Guarded so a caller may run Init before Awake without subscribing twice; with no
        // SubOptions only the flag is set.
        if (isInitialized) return;
        if (SubOptions != null) {
            ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
            Events.AddListener<ToolbarSizeChangedEvent>(onToolbarSizeChanged);

            // Looked up by child name; stays null when no such child exists, which
            // createOpenAnimation checks.
            SubOptionsCloseButton = (RectTransform) SubOptions.Find("Close Button");
            thisRectTransform = (RectTransform) transform;
            thisLayoutElement = GetComponent<LayoutElement>();
            // Captured once so the first ShowSubOptions can put the panel back at this Y before
            // animating.
            startPositionY = SubOptions.anchoredPosition.y;
        }

        isInitialized = true;
    }


    private void OnEnable() {
        if (SubOptions != null) {
            StartCoroutine(attractSubOptionsCoroutine(3));
        }
    }

    private void OnDestroy() {
        if (SubOptions != null) {
            ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
            Events.RemoveListener<ToolbarSizeChangedEvent>(onToolbarSizeChanged);
        }

        if (subOptionsAnimation != null) subOptionsAnimation.Kill(false);
    }

    #endregion

    protected virtual float getAnchorPosYOffset() {
        return 20f;
    }

    #region External events

    private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev) {
        onAdjustmentNeeded();
    }

    private void onToolbarSizeChanged(ToolbarSizeChangedEvent ev) {
        onAdjustmentNeeded();
    }

    private void onAdjustmentNeeded() {
        // The Unity null check skips handlers that still fire after this object is destroyed, and
        // inactive buttons are left alone.
        if (this != null && gameObject.activeInHierarchy) {
            setSubOptionsScale();
            attractSubOptions();
        }
    }

    private void setSubOptionsScale() {
        Vector2 sizeDifference = thisRectTransform.sizeDelta;
    
        // Example: an actual width of 80 against a preferred width of 100 gives a uniform panel
        // scale of 0.8.
        float scale = sizeDifference.x / thisLayoutElement.preferredWidth;
    
        SubOptions.SetLocalScaleXY(scale, scale);
    }

    private Vector2 getFinalPivotPosition() {
        // Vertical pivot is the offset divided by (height minus offset): an offset of 20 and a
        // height of 220 give 20/200 = 0.1. Animating the pivot shifts the panel relative to its
        // anchored position.
        return new Vector2(0.5f, getAnchorPosYOffset() / (SubOptions.rect.height - getAnchorPosYOffset()));
    }

    #endregion

    #region Attract Icons Methods

    private Coroutine attractSubOptionsRoutine;

    private void attractSubOptions() {
        if (attractSubOptionsRoutine != null)
            StopCoroutine(attractSubOptionsRoutine);
        attractSubOptionsRoutine = StartCoroutine(attractSubOptionsCoroutine(2));
    }

    /// <summary>
    /// Realigns on each of the next frames and once more at end of frame, since layout may settle
    /// late: nFrames 2 gives three updates, nFrames 3 gives four.
    /// </summary>
    private IEnumerator attractSubOptionsCoroutine(int nFrames = 2) {
        for (int i = 1; i < nFrames; i++) {
            updatePositionAndAnimation();
            yield return null;
        }

        updatePositionAndAnimation();

        yield return Yielders.EndOfFrame;
        updatePositionAndAnimation();
        attractSubOptionsRoutine = null;
    }

    private Tween pivotAnimation;

    private void createOpenAnimation() {
        // Auto-kill is off so the sequence survives completion and can be replayed forwards and
        // backwards.
        subOptionsAnimation = DOTween.Sequence().SetAutoKill(false);

        pivotAnimation = DOTween.To(
            () => SubOptions.pivot,

            pivot => {
                SubOptions.pivot = pivot;
            }

            , getFinalPivotPosition(), .25f
        );
        subOptionsAnimation.Join(pivotAnimation);

        if (SubOptionsCloseButton != null) {
            // The close button slides to Y -25 and fades out while the panel opens, and both
            // reverse when played backwards.
            subOptionsAnimation.Join(SubOptionsCloseButton.DOAnchorPosY(-25, .25f));
            subOptionsAnimation.Join(SubOptionsCloseButton.GetComponent<Image>().DOFade(0f, .1f));
        }
    }

    private void updatePositionAndAnimation() {
        // Only the world X is matched to the button; Y and the animation are left as they are.
        SubOptions.SetPositionX(transform.position.x);
    }

    #endregion

    #region Show/Hide methods

    public void ShowSubOptions() {
        if (SubOptions == null) return;

        // The first show resets the panel's Y and scale and then builds the sequence. No
        // PlayForward is issued here, so this first run depends on DOTween's autoplay setting.
        if (subOptionsAnimation == null) {
            SubOptions.anchoredPosition = new Vector2(
                SubOptions.anchoredPosition.x,
                startPositionY
            );

            setSubOptionsScale();
            createOpenAnimation();
        } else {
            updatePositionAndAnimation();
            subOptionsAnimation.PlayForward();
        }

        isShowingSubOptions = true;
    }

    public void HideSubOptions() {
        if (SubOptions == null) return;

        updatePositionAndAnimation();

        subOptionsAnimation.PlayBackwards();

        isShowingSubOptions = false;
    }

    public bool IsShowingSubOptions() {
        return isShowingSubOptions;
    }

    #endregion
}
