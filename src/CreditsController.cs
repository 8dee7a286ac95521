/*
 * Builds the credits as one rich-text string from an ordered list of text, image and space items,
 * puts it in a TextMeshPro label inside a CreditsScroller, and scrolls it from top to bottom by
 * itself. Padding equal to the screen height above and below the content makes the text start
 * below the view and leave fully at the top. A coroutine lowers the scroller's normalized position
 * a little each frame. A drag stops the coroutine, and releasing starts a new one from wherever
 * the user left the content. Reaching the bottom invokes OnBackButtonClick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : MonoBehaviour
{
    /// <summary>
    /// Its content object must carry a VerticalLayoutGroup, which Start reads and changes; its drag
    /// events pause and resume the auto-scroll.
    /// </summary>
    [SerializeField] private CreditsScroller creditsScroller = null;
    [SerializeField] private TextMeshProUGUI scrollContent = null;

    /// <summary>
    /// Holds the running scroll coroutine so that a drag can stop that exact instance; it is null
    /// while the user is dragging.
    /// </summary>
    private IEnumerator routine;
    /// <summary>
    /// Normalized scroll units per second, computed once in Start from the label's height.
    /// </summary>
    private float scrollDelta;

    /// <summary>
    /// Scroll speed in the label's height units per second, before it is turned into a normalized
    /// rate.
    /// </summary>
    private const float scrollRateConst = 50f;

    /// <summary>
    /// Invoked once the auto-scroll reaches the bottom, so it must be assigned by then.
    /// </summary>
    public Action OnBackButtonClick;

    /// <summary>
    /// Subscribes in Awake so that both drag callbacks are in place before Start's first frame
    /// runs.
    /// </summary>
    private void Awake()
    {
        creditsScroller.OnBeginDragAction += onBeginDragScroller;
        creditsScroller.OnEndDragAction += onEndDragScroller;
    }

    private IEnumerator Start()
    {
        // In a ScrollRect, 1 is the top and 0 the bottom, so the credits begin at their first
        // line.
        creditsScroller.verticalNormalizedPosition = 1f;

        // The root RectTransform's height, truncated to an int, stands for the visible height used
        // as padding.
        int viewportHeight = (int)transform.root.GetComponent<RectTransform>().rect.height;
        VerticalLayoutGroup contentLayoutGroup = creditsScroller.content.GetComponent<VerticalLayoutGroup>();
        RectOffset offset = contentLayoutGroup.padding;
        // Top and bottom padding of one full screen each let the text scroll in from below and out
        // past the top.
        offset.top = viewportHeight;
        offset.bottom = viewportHeight;
        contentLayoutGroup.padding = offset;

        scrollContent.lineSpacing = 10;
        scrollContent.text = buildCreditsText();
        // Waits one frame so the layout can update and the label's height reflects the new text
        // before it is read.
        yield return null;
        // For example, a label 2000 units tall gives 50 / 2000 = 0.025 per second, so a full pass
        // from 1 down to 0 takes 40 seconds.
        scrollDelta = scrollRateConst / scrollContent.rectTransform.rect.height;
        routine = moveContent();
        StartCoroutine(routine);
    }

    /// <summary>
    /// Turns each item into TextMeshPro rich-text tags in list order and joins them into one
    /// string.
    /// </summary>
    public string buildCreditsText()
    {
        StringBuilder sb = new StringBuilder();
        foreach (CreditsItem item in getCreditsStructure())
        {
            // Matches exact types only, so an item of any other type, including a subclass, adds
            // nothing.
            if (item.GetType() == typeof(CreditsText))
            {
                CreditsText creditsText = (CreditsText)item;
                string sizedText = getSizedText(creditsText.text, creditsText.size);
                // Size goes inside color, so ("X", 15, "#1E1E1E") becomes
                // <color=#1E1E1E><size=15>X</size></color> followed by a line break.
                if (creditsText.color != null)
                {
                    sizedText = getColoredText(sizedText, creditsText.color);
                }
                sb.AppendLine(sizedText);
            }
            else if (item.GetType() == typeof(CreditsImage))
            {
                CreditsImage creditsImage = (CreditsImage)item;
                string graphics = getGraphics(creditsImage.spriteAssetName, creditsImage.imageName, creditsImage.imageSize);
                sb.AppendLine(graphics);
            }
            else if (item.GetType() == typeof(CreditsSpace))
            {
                CreditsSpace creditsSpace = (CreditsSpace)item;
                // A space is an empty line whose font size equals its height, appended without an
                // extra line break, so a larger height gives a taller gap.
                string sizedText = getSizedText("\n", creditsSpace.height);
                sb.Append(sizedText);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// List order is the on-screen order. Headings come from Language.Get keys, so they follow the
    /// current language, while names and link lines stay fixed.
    /// </summary>
    private List<CreditsItem> getCreditsStructure()
    {
        List<CreditsItem> creditsStructure = new List<CreditsItem>();

        creditsStructure.Add(new CreditsText(Language.Get("app-name"), size: 40f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-director"), size: 20f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Alex Marlowe", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-design"), size: 20f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Sam Whitfield", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-programming"), size: 20f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Chris Penrose", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Jordan Hale", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Morgan Ellery", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Taylor Brennick", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Casey Thorne", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Riley Ashdown", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Jamie Corwin", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-sound"), size: 20f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Alex Marlowe", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-thanks"), size: 20f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("Dana Holloway", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Robin Kessler", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Avery Lindqvist", size: 15f, color: "#1E1E1E"));
        // The localized format string receives the localized app name as its {0} argument, and the
        // result is put in parentheses after the name.
        creditsStructure.Add(new CreditsText("Quinn Harrow (" + string.Format(Language.Get("credits-logo-animation"), Language.Get("app-name")) + ")", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Example School Group", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Example Town Council", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Cyrolia Music Academy - Lousã", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Example Music Publishing", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-mentor-teachers") + ":", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("Blair Stanton", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Emery Castell", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Sydney Marchetti", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Parker Lowell", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Reese Calloway", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Harper Linden", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText(Language.Get("credits-licenses"), size: 20f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("CSV Parser (C#)", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Boris Dongarov", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("codeproject.com/info/cpol10.aspx", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("DejaVu Fonts", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("dejavu-fonts.github.io/License.html", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("MusicXML.Net", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Vincent Daron, Steven Solomon", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("github.com/vdaron/MusicXml.Net/blob/develop/LICENCE", size: 15f, color: "#1E1E1E"));
        
        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("NanoXML", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("BrokenEvent", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("codeproject.com/info/cpol10.aspx", size: 15f, color: "#1E1E1E"));
        
        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("NAudio", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Mark Heath", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("naudio.codeplex.com/license", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("Ookii.Dialogs", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Sven Groot, Vladimir Svyatski", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("github.com/vsvyatski/ookii.dialogs/blob/master/LICENSE", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("Resource Han Rounded", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Cyano Hao", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("github.com/CyanoHao/Resource-Han-Rounded/blob/master/LICENSE.txt", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));
        creditsStructure.Add(new CreditsText("UnityStandaloneFileBrowser", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Gökhan Gökçe", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("github.com/gkngkc/UnityStandaloneFileBrowser/blob/master/LICENSE.txt", size: 15f, color: "#1E1E1E"));

        creditsStructure.Add(new CreditsSpace(height: 15f));

        // Follows a 15 space directly, so the two stack into one larger gap before the closing
        // lines.
        creditsStructure.Add(new CreditsSpace(height: 30f));
        creditsStructure.Add(new CreditsText("Cyrolia", size: 15f, color: "#1E1E1E"));
        creditsStructure.Add(new CreditsText("Copyright © 2016-2021", size: 15f, color: "#1E1E1E"));

        return creditsStructure;
    }

    /// <summary>
    /// The size is formatted into the tag as a number, so 15f gives &lt;size=15&gt;.
    /// </summary>
    private string getSizedText(string text, float size)
    {
        return string.Format("<size={1}>{0}</size>", text, size);
    }

    private string getColoredText(string text, string color)
    {
        return string.Format("<color={1}>{0}</color>", text, color);
    }

    /// <summary>
    /// With made-up values ("icons", "logo", 64) the result is &lt;size=64&gt;&lt;sprite="icons"
    /// name=logo&gt;&lt;/size&gt;.
    /// </summary>
    private string getGraphics(string spriteAssetName, string imageName, float imageSize)
    {
        return string.Format("<size={2}><sprite=\"{0}\" name={1}></size>", spriteAssetName, imageName, imageSize);
    }

    /// <summary>
    /// Clears routine after stopping it, so a repeated begin-drag finds null and does nothing.
    /// </summary>
    private void onBeginDragScroller()
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
    }

    /// <summary>
    /// Starts a new coroutine, which reads the position where the user released the content.
    /// </summary>
    private void onEndDragScroller()
    {
        routine = moveContent();
        StartCoroutine(routine);
    }

    /// <summary>
    /// Counts down from the current normalized position instead of from 1, so scrolling resumes
    /// from wherever a drag left it.
    /// </summary>
    private IEnumerator moveContent()
    {
        float verticalMostlyNormalizedPosition = creditsScroller.verticalNormalizedPosition;
        // If a drag left the content at the bottom already, the loop is skipped and the callback
        // fires at once.
        while (verticalMostlyNormalizedPosition > 0f)
        {
            // The rate is per second, so the speed does not depend on the frame rate.
            verticalMostlyNormalizedPosition -= Time.deltaTime * scrollDelta;
            creditsScroller.verticalNormalizedPosition = verticalMostlyNormalizedPosition;
            yield return null;
        }
        // Reached only when the loop ends on its own; a stopped coroutine never gets here.
        OnBackButtonClick();
    }
}

/// <summary>
/// Empty base that lets text, image and space items share one list.
/// </summary>
class CreditsItem
{

}

class CreditsText : CreditsItem
{
    public string text;
    public float size;
    /// <summary>
    /// Null means no color tag is added.
    /// </summary>
    public string color;

    public CreditsText(string text, float size, string color = null)
    {
        this.text = text;
        this.size = size;
        this.color = color;
    }
}

class CreditsImage : CreditsItem
{
    public string spriteAssetName;
    public string imageName;
    /// <summary>
    /// Used as the font size around the sprite tag, which controls the sprite's rendered size.
    /// </summary>
    public float imageSize;

    public CreditsImage(string spriteAssetName, string imageName, float imageSize)
    {
        this.imageSize = imageSize;
        this.spriteAssetName = spriteAssetName;
        this.imageName = imageName;
    }
}

class CreditsSpace : CreditsItem
{
    /// <summary>
    /// Used as a font size, not as a pixel height.
    /// </summary>
    public float height;

    public CreditsSpace(float height)
    {
        this.height = height;
    }
}
