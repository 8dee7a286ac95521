using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the help (HelpData's entries, each with its images, one after the other) and finds a
/// text in it: every occurrence gets highlight quads from HelpPools over its characters, and the
/// view scrolls to the chosen one. An occurrence inside a &lt;link="id"&gt; tag carries that id, so
/// help mode can tell the control's own entry from other mentions of the same words.
/// </summary>
public class HelpController : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI helpText;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private GameObject highlightPrefab;
	[SerializeField] private Color occurrenceColor = new Color(1f, 0.92f, 0.016f, 0.35f);
	[SerializeField] private Color currentOccurrenceColor = new Color(1f, 0.6f, 0f, 0.6f);

	private readonly HelpData helpData = new HelpData();
	private readonly List<HelpOccurrence> occurrences = new List<HelpOccurrence>();
	// Index of each entry's first shown character.
	private readonly List<int> entryStartIndexes = new List<int>();
	private string shownText = "";
	// The link id around each shown character, null outside links.
	private readonly List<string> linkIds = new List<string>();

	public IList<HelpOccurrence> OccurrencesList => occurrences;

	private void Awake()
	{
		HelpPools.Initialize(transform, highlightPrefab);
		helpData.Load();

		var text = new StringBuilder();
		var entryStarts = new List<int>();
		for (int i = 0; i < helpData.SheetLength; i++)
		{
			if (i > 0)
				text.Append("\n\n");
			entryStarts.Add(text.Length);
			text.Append(helpData.GetImagesRTFCode(i));
			text.Append(helpData.Get(i));
		}
		helpText.text = text.ToString();
		ReadShownText(helpText.text, entryStarts);
	}

	/// <summary>
	/// Waits a frame for the text layout, then replaces the previous occurrences with those of
	/// searchText (letter case ignored).
	/// </summary>
	public IEnumerator SearchFor(string searchText)
	{
		ClearOccurrences();
		yield return null;

		if (string.IsNullOrEmpty(searchText))
			yield break;

		TMP_TextInfo textInfo = helpText.textInfo;
		int start = shownText.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase);
		while (start >= 0)
		{
			var occurrence = new HelpOccurrence
			{
				Text = shownText.Substring(start, searchText.Length),
				LinkID = linkIds[start],
				StartIndex = start,
				EndIndexPlusOne = start + searchText.Length
			};
			AddHighlights(occurrence, textInfo);
			occurrences.Add(occurrence);
			start = shownText.IndexOf(searchText, start + searchText.Length, System.StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Marks the occurrence as the current one and scrolls it into the middle of the view.
	/// </summary>
	public void MoveToOccurrence(int index)
	{
		for (int i = 0; i < occurrences.Count; i++)
		{
			foreach (UISimpleQuad quad in occurrences[i].highlightGraphics)
				quad.color = i == index ? currentOccurrenceColor : occurrenceColor;
		}
		ScrollToCharacter(occurrences[index].StartIndex);
	}

	public void MoveToEntry(int entryIndex)
	{
		ScrollToCharacter(entryStartIndexes[entryIndex]);
	}

	private void ClearOccurrences()
	{
		foreach (HelpOccurrence occurrence in occurrences)
		{
			foreach (UISimpleQuad quad in occurrence.highlightGraphics)
				HelpPools.HelpHighlights.Add(quad.transform);
		}
		occurrences.Clear();
	}

	/// <summary>
	/// One quad per line the occurrence covers, from its first to its last character there.
	/// </summary>
	private void AddHighlights(HelpOccurrence occurrence, TMP_TextInfo textInfo)
	{
		int first = occurrence.StartIndex;
		for (int i = occurrence.StartIndex; i < occurrence.EndIndexPlusOne; i++)
		{
			bool lineEnds = i == occurrence.EndIndexPlusOne - 1
			                || textInfo.characterInfo[i + 1].lineNumber != textInfo.characterInfo[first].lineNumber;
			if (!lineEnds)
				continue;

			Vector3 bottomLeft = textInfo.characterInfo[first].bottomLeft;
			Vector3 topRight = textInfo.characterInfo[i].topRight;
			Transform highlight = HelpPools.HelpHighlights.Get();
			highlight.SetParent(helpText.transform, false);
			var rectTransform = (RectTransform)highlight;
			rectTransform.pivot = Vector2.zero;
			rectTransform.anchoredPosition = bottomLeft;
			rectTransform.sizeDelta = topRight - bottomLeft;
			UISimpleQuad quad = highlight.GetComponent<UISimpleQuad>();
			quad.color = occurrenceColor;
			occurrence.highlightGraphics.Add(quad);
			first = i + 1;
		}
	}

	private void ScrollToCharacter(int characterIndex)
	{
		float textHeight = helpText.preferredHeight;
		float viewHeight = ((RectTransform)scrollRect.transform).rect.height;
		if (textHeight <= viewHeight || characterIndex >= helpText.textInfo.characterCount)
			return;

		// Character boxes are measured down from the top of the text rect.
		float fromTop = helpText.rectTransform.rect.yMax - helpText.textInfo.characterInfo[characterIndex].topRight.y;
		float scrolled = Mathf.Clamp(fromTop - viewHeight / 2f, 0f, textHeight - viewHeight);
		scrollRect.verticalNormalizedPosition = 1f - scrolled / (textHeight - viewHeight);
	}

	/// <summary>
	/// The characters the text shows (rich-text tags left out), each with the link it is in, and
	/// where the entries that begin at entryStarts in the text begin among them.
	/// </summary>
	private void ReadShownText(string text, List<int> entryStarts)
	{
		var shown = new StringBuilder();
		string linkId = null;
		for (int i = 0; i < text.Length; i++)
		{
			if (entryStarts.Contains(i))
				entryStartIndexes.Add(shown.Length);
			int tagEnd = text[i] == '<' ? text.IndexOf('>', i) : -1;
			if (tagEnd < 0)
			{
				shown.Append(text[i]);
				linkIds.Add(linkId);
				continue;
			}

			string tag = text.Substring(i + 1, tagEnd - i - 1);
			if (tag.StartsWith("link="))
				linkId = tag.Substring(5).Trim('"');
			else if (tag == "/link")
				linkId = null;
			i = tagEnd;
		}
		shownText = shown.ToString();
	}
}
