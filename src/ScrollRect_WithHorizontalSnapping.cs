using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A ScrollRect replacement with horizontal snapping.
/// </summary>
public class ScrollRect_WithHorizontalSnapping : ScrollRect
{
    /// <summary>
    /// The min speed to change screens with one drag interaction.
    /// </summary>
    private const float minSpeedForSnap = 100;

    /// <summary>
    /// The event called when the screen changes, passing the new index on screen as a parameter.
    /// </summary>
    public event System.Action<int> ScreenChangedEvent;

    /// <summary>
    /// <see cref="ScrollRect.Start"/>
    /// </summary>
    protected override void Start()
    {
        base.Start();
        StartCoroutine( DelayedStart() );
    }

    private IEnumerator DelayedStart()
    {
        // Two frames pass before the position is reset and the first page reported, so listeners
        // that subscribe in their own start still receive it.
        yield return null; // fixes a strange bug where the OnValidate() in DotsController is not called completely.
        yield return null; // same as above.

        horizontalNormalizedPosition = 0;
        ScreenChangedEvent?.Invoke( CalculateCurrentChildIndex() );
    }

    /// <summary>
    /// <see cref="ScrollRect.OnInitializePotentialDrag(UnityEngine.EventSystems.PointerEventData)"/>
    /// </summary>
    public override void OnInitializePotentialDrag( PointerEventData eventData )
    {
        base.OnInitializePotentialDrag( eventData );
        // Records where and when the drag began so the end of the drag can judge flick speed.
        startChildIndex = CalculateCurrentChildIndex();
        lastChildIndex = startChildIndex;
        startDragTime = Time.time;
        startDragPosition = eventData.position;

        // A new touch cancels any snap animation still moving.
        if ( moveCoroutine != null )
        {
            StopCoroutine( moveCoroutine );
            moveCoroutine = null;
        }
    }

    /// <summary>
    /// <see cref="ScrollRect.OnDrag(UnityEngine.EventSystems.PointerEventData)"/>
    /// </summary>
    public override void OnDrag( PointerEventData eventData )
    {
        base.OnDrag( eventData );
        int childIndex = CalculateCurrentChildIndex();

        if ( childIndex != lastChildIndex )
        {
            lastChildIndex = childIndex;
            ScreenChangedEvent?.Invoke( childIndex );
        }
    }

    /// <summary>
    /// <see cref="ScrollRect.OnEndDrag(UnityEngine.EventSystems.PointerEventData)"/>
    /// </summary>
    public override void OnEndDrag( PointerEventData eventData )
    {
        base.OnEndDrag( eventData );
        int childIndex = CalculateCurrentChildIndex();
        // If the drag crossed into another page, snap there; otherwise a fast enough flick moves
        // one page.
        int childIndexToSnap = childIndex != startChildIndex
            ? childIndex
            : GetChildIndexToSnap( childIndex, startDragPosition.x, eventData.position.x, startDragTime, Time.time );

        MoveToChild( childIndexToSnap );
    }

    /// <summary>
    /// Moves the content screen to the <paramref name="targetChildIndex"/> child index in the content <see
    /// cref="Transform"/>.
    /// </summary>
    /// <param name="targetChildIndex">The content screen child index to move to (does not refer to the
    /// <see cref="DotsController.dots"/>.</param>
    /// <param name="movementDuration">Merely for visual effect.</param>
    public void MoveToChild( int targetChildIndex, float movementDuration = 0.1f )
    {
        if ( moveCoroutine != null )
        {
            StopCoroutine( moveCoroutine );
            moveCoroutine = null;
        }

        // Page index maps to normalized position; with 5 pages, index 2 gives 0.5. A single page
        // divides by zero.
        float normalizedPostion = targetChildIndex / (float) ( content.childCount - 1 );
        moveCoroutine = StartCoroutine( MoveToNormalizedPosition( normalizedPostion, movementDuration ) );
        // Listeners hear the target page at once, before the animation ends.
        ScreenChangedEvent?.Invoke( targetChildIndex );
    }

    protected int lastChildIndex;

    protected int CalculateCurrentChildIndex()
    {
        // Nearest page to the current scroll, e.g. 0.6 with 5 pages rounds to 2.
        return Mathf.RoundToInt( horizontalNormalizedPosition * ( content.childCount - 1 ) );
    }

    protected int startChildIndex;
    protected float startDragTime;
    protected Vector2 startDragPosition;
    protected Coroutine moveCoroutine;

    protected virtual int GetChildIndexToSnap( int currentChildIndex, float start, float end, float startTime,
        float endTime )
    {
        // Pixels per second; a rightward swipe is positive and moves back one page, a leftward one
        // moves forward. Both are clamped at the ends.
        float velocity = ( end - start ) / ( endTime - startTime );

        if ( velocity >= minSpeedForSnap )
        {
            if ( currentChildIndex > 0 )
            {
                currentChildIndex--;
            }
        }
        else if ( velocity <= -minSpeedForSnap )
        {
            if ( currentChildIndex < content.childCount - 1 )
            {
                currentChildIndex++;
            }
        }

        return currentChildIndex;
    }

    protected virtual IEnumerator MoveToNormalizedPosition( float normalizedPos, float duration )
    {
        float startTime = Time.time;
        // Constant-speed move from the current position; the final line snaps exactly onto the
        // target in case frame steps overshoot or fall short.
        float step = ( normalizedPos - horizontalNormalizedPosition ) / duration;

        while ( Time.time - startTime < duration )
        {
            yield return null;
            horizontalNormalizedPosition += step * UnityService.deltaTime;
        }

        horizontalNormalizedPosition = normalizedPos;
    }
}
