using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

/// <summary>
/// A bunch of dots to controll the instrument's picker menu. The logic controlls the dots while
/// the <see cref="ScrollRect_WithHorizontalSnapping"/> controlls the scrollling
/// behaviour.
/// </summary>
public class DotsController : MonoBehaviour
{
    [SerializeField] private ScrollRect_WithHorizontalSnapping scrollRectWithSnapping;
    [SerializeField] private Image[] dots;
    [SerializeField] private Color focusedDotColor = Color.white;
    [SerializeField] private Color unfocusedDotColor = new Color( 1, 1, 1, 0.3f );

    /// <summary>
    /// Populates the <see cref="dots"/> collection.
    /// </summary>
    private void OnValidate()
    {
        // Only runs in the editor and collects every child image, so the dots cannot carry images
        // of their own.
        dots = GetComponentsInChildren<Image>();
        ChangeDot( 0 );
    }

    private void Start()
    {
        int numberOfScreens = scrollRectWithSnapping.content.childCount;
        // More pages than dots only logs an error, and the dots are then left as they were.
        if ( numberOfScreens > dots.Length )
        {
            Debug.LogError( "Needs more dots!" );
        }
        else
        {
            for ( int i = 0; i < dots.Length; i++ )
            {
                dots[i].gameObject.SetActive( i < numberOfScreens );
            }
        }

        // The scroll view drives which dot is highlighted.
        scrollRectWithSnapping.ScreenChangedEvent += ChangeDot;
    }

    /// <summary>
    /// Changes the dots in the screen based on the focused one.
    /// </summary>
    private void ChangeDot( int index )
    {
        for ( int i = 0; i < dots.Length; i++ )
        {
            dots[i].color = unfocusedDotColor;
        }

        // The index is not range-checked, so it must be smaller than the dot count.
        dots[index].color = focusedDotColor;
    }

    /// <summary>
    /// Moves the scrollRectWithSnapping to the desired index.
    /// </summary>
    /// <param name="dotIndex">The index to where we should go.</param>
    public void OnDotClicked( int dotIndex )
    {
        scrollRectWithSnapping.MoveToChild( dotIndex );
    }
}
