using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Renders the score page by page through an offscreen camera and writes the pages as JPG images
/// into an A4 PDF.
/// </summary>
public class ScreenshotsExporter : MonoBehaviour
{
	[SerializeField]
	private Camera screenshotCamera;

	[SerializeField]
	private ScoreObject scoreObject;

	[SerializeField]
	private bool allowExportKey;

	[SerializeField]
	private bool doExportIndividualImages;

	// A4 size is 210 wide, 297 high
	private const float A4_Width_MM = 210f;
	private const float A4_Height_MM = 297f;
	/// <summary>
	/// 210 / 297 ≈ 0.707 width over height; the camera aspect and the texture clamping both use it.
	/// </summary>
	private const float A4_AspectRatio = A4_Width_MM / A4_Height_MM;

	private const float A4_Width_Inches = 8.267716f;
	private const float A4_Height_Inches = 11.692914f;

	// With this DPI, score lines are good-looking 100% size
	// 300 PPI = 3508 pixels for height
	private const int Original_A4_Width_Pixels = 2480;
	private const int Original_A4_Height_Pixels = 3508;

	/// <summary>
	/// Upper limit for either texture side when pages are enlarged.
	/// </summary>
	private const int MaxTextureSize = 16384;

	// Margins in score units are multiplied with screen scale to get real-life equivalents
	private const float PageTopMarginInScoreUnits = 180f;
	private const float PageBottomMarginInScoreUnits = 180f;

	private void OnValidate()
	{
		// Just a precaution
		if (this.screenshotCamera == null)
			this.screenshotCamera = GetComponent<Camera>();

		if (this.scoreObject == null)
			this.scoreObject = FindObjectOfType<ScoreObject>();

		// Kept below other cameras and disabled so it never draws on screen; it renders only on
		// demand.
		screenshotCamera.depth = -100f;
		screenshotCamera.enabled = false;
	}

	private void Awake()
	{
		// The game object must be active, otherwise the screenshots are not taken normally
		this.gameObject.SetActive(true);
		screenshotCamera.depth = -100f;
		screenshotCamera.enabled = false;

		screenshotCamera.aspect = A4_AspectRatio;
	}

	public bool ExportToPDF(FileSystemPathWrapper saveFolderPath)
	{
		// Ratio for A4 sizing
		float sheetContentWidth = scoreObject.SheetConfig.SheetWidth;
		float sheetPadding = scoreObject.SheetConfig.SheetPadding;
		float staffScale = scoreObject.transform.localScale.y;

		float verticalNotesOffset = scoreObject[scoreObject.Score.GetFirstVisibleStaffIndex(), 0].Highlight.size.y * staffScale / 2f;

		// Margins are applied both to top and bottom, converted from score units to world units.
		float topMarginInReallife = PageTopMarginInScoreUnits * staffScale;
		float bottomMarginInReallife = PageBottomMarginInScoreUnits * staffScale;

		float set_sheetWorldWidth = (sheetContentWidth + 2f * sheetPadding) * staffScale;
		// Half the A4 page height for this width, used as the orthographic size, which is half the
		// view height.
		float sheetWorldHeightReallifeRatio = set_sheetWorldWidth / A4_AspectRatio / 2f;

		// Height from the top of the first staff to the bottom of the last staff in the first
		// line, widened by half a note highlight at each end.
		float partHeight = scoreObject.StaffObjects[0].StaffBackgroundsParent.GetChild(0).position.y + verticalNotesOffset - (scoreObject.StaffObjects.Last().StaffBackgroundsParent.GetChild(0).position.y - verticalNotesOffset);

		float sheetWorldWidth = scoreObject.GetSheetBounds().width;
		float sheetWorldHeight = sheetWorldWidth / A4_AspectRatio;

		// There is a difference between screenshotCamera and SheetsBackground bounds to the height. This better preserves the A4 ratio part.
		screenshotCamera.orthographicSize = sheetWorldHeightReallifeRatio * sheetWorldWidth / set_sheetWorldWidth;

		int screenShotWidth = Original_A4_Width_Pixels;
		int screenShotHeight = Original_A4_Height_Pixels;

		ScreenshotTakerPlayMode screenShotTaker = new ScreenshotTakerPlayMode(screenshotCamera, screenShotWidth, screenShotHeight);
		List<byte[]> jpgPages = new List<byte[]>();
		List<Vector2Int> jpgPageSizes = new List<Vector2Int>();

		// The usable page height after removing both margins.
		float heightLimit = sheetWorldHeight - (topMarginInReallife + bottomMarginInReallife);

		// The maximum page height is saved to get texture size that keeps the quality in larger stacks
		float originalContentWorldHeight = heightLimit;

		// Shrink the score if the part is bigger than default orthographicsize
		bool shrinkScore = partHeight > heightLimit;
		// When one line is taller than a page, the sheet is widened by 1/factor and reloaded, so
		// the line shrinks relative to the page width; e.g. factor 0.8 widens the sheet 1.25×.
		if (shrinkScore)
		{
			float factor = heightLimit / partHeight;

			scoreObject.SheetConfig.SheetPadding = sheetPadding / factor;
			scoreObject.SheetConfig.SheetWidth = sheetContentWidth / factor;
			scoreObject.ReloadScore();

			sheetWorldWidth = scoreObject.GetSheetBounds().width;
			sheetWorldHeight = sheetWorldWidth / A4_AspectRatio;
			screenshotCamera.orthographicSize = sheetWorldHeightReallifeRatio * sheetWorldWidth / set_sheetWorldWidth;

			// Margins grow by the same amount so they keep their size on the printed page.
			topMarginInReallife /= factor;
			bottomMarginInReallife /= factor;
			heightLimit = sheetWorldHeight - (topMarginInReallife + bottomMarginInReallife);
		}

		// Everything is hidden first; each page then shows only its own lines, so nothing from
		// other pages appears in the image.
		SetActiveObjects(false);

		int lineIndex = 0;
		int growingFirstMeasureInThisLineIndex = 0;

		// Iterate all measure lines
		int lineCount = scoreObject.StaffObjects[0].MeasureObjects.Last().IndexOfMeasureLine + 1;

		// Include the top SheetInfo part in the page top.
		float initialPageTop = (scoreObject.SheetConfig.SheetInfoTopPadding + scoreObject.SheetConfig.SheetPadding) * staffScale;

		while (lineIndex < lineCount)
		{
			// We affix parts top down e.g. 
			// All measures for first part
			// All measures for second part
			// 
			// instead of 
			// 1. first measures o first two parts
			// 2. second measures o first two parts
			//
			// for readability
			float pageTop = lineIndex == 0
				? topMarginInReallife - initialPageTop
				: scoreObject.StaffObjects[0].StaffBackgroundsParent.GetChild(lineIndex).position.y + verticalNotesOffset + topMarginInReallife;

			screenshotCamera.transform.SetPositionY(pageTop - screenshotCamera.orthographicSize);

			int firstLineOnPageIndex = lineIndex;
			int firstMeasureOnPageIndex = growingFirstMeasureInThisLineIndex;

			bool includedOne = false;
			float pageContentHeight = 0f;

			// Find the last measure line that fits to this screenshot
			for (; lineIndex < lineCount; lineIndex++)
			{
				if (lineIndex == 0)
				{
					// Initiate on the first part
					float boundsDif = -(scoreObject.StaffObjects[0].StaffBackgroundsParent.GetChild(0).position.y + verticalNotesOffset) - initialPageTop;
					pageContentHeight += boundsDif;
				}

				if (includedOne)
				{
					if (scoreObject.StaffObjects.Count > 1)
						pageContentHeight += scoreObject.SheetConfig.MultipleStavesYSpaceBetweenMeasureLines * staffScale;
					else
						pageContentHeight += scoreObject.SheetConfig.SingleStaffYSpaceBetweenMeasureLines * staffScale;
				}

				pageContentHeight += partHeight;

				// The 0.001 tolerance lets a line that exactly fills the page still count as
				// fitting.
				bool isLastPage = pageContentHeight < heightLimit + 0.001f;
				if (!isLastPage)
				{
					// Next line won't fit anymore: flush the content we have now

					// Stop including more to this page
					if (includedOne)
						break;

					// Shrink page (one part doesn't fit in the page)
					float factor = pageContentHeight / partHeight;
					float shrinkWidth = sheetWorldWidth * factor;

					float originalOrthographicSize = screenshotCamera.orthographicSize;
					screenshotCamera.orthographicSize = sheetWorldHeightReallifeRatio * shrinkWidth / set_sheetWorldWidth;
					// Moves the camera down by the growth in size, so the top of the view stays in
					// place.
					screenshotCamera.transform.AddToPositionY(-(screenshotCamera.orthographicSize - originalOrthographicSize));

					isLastPage = true;

					// The pixel size is scaled by the content-to-page height ratio to keep the
					// resolution; e.g. content 1.5× the page makes a 3720×5262 texture.
					float heightRatio = originalContentWorldHeight / pageContentHeight;
					screenShotWidth = (int)(screenShotWidth / heightRatio);
					screenShotHeight = (int)(screenShotHeight / heightRatio);

					// Restrict texture size too
					if (screenShotWidth > MaxTextureSize)
					{
						screenShotWidth = MaxTextureSize;
						// Clamping recomputes the other side from the A4 ratio, so the image stays
						// A4-shaped.
						screenShotHeight = (int)(screenShotWidth / A4_AspectRatio);
					}
					if (screenShotHeight > MaxTextureSize)
					{
						screenShotHeight = MaxTextureSize;
						screenShotWidth = (int)(screenShotHeight * A4_AspectRatio);
					}

					// The taker is recreated at the new size and keeps that size for every later
					// page.
					screenShotTaker.Dispose();
					screenShotTaker = new ScreenshotTakerPlayMode(screenshotCamera, screenShotWidth, screenShotHeight);
				}

				if (isLastPage)
				{
					// Returns the index of the first measure in the next line, so consecutive
					// lines can be walked in order.
					growingFirstMeasureInThisLineIndex = MeasureLineSetActive(scoreObject, growingFirstMeasureInThisLineIndex, lineIndex, true);
					includedOne = true;
				}
			}

			byte[] jpgImage = screenShotTaker.TakeScreenShot(ImageFormat.JPG);
			jpgPages.Add(jpgImage);
			jpgPageSizes.Add(new Vector2Int(screenShotWidth, screenShotHeight));

			// Reset the camera to its initial size
			screenshotCamera.orthographicSize = sheetWorldHeightReallifeRatio * sheetWorldWidth / set_sheetWorldWidth;

			int firstMeasureInThisLineIndex = firstMeasureOnPageIndex;
			// Hides again the lines shown for this page, starting from the page's first measure.
			for (int i = firstLineOnPageIndex; i < lineIndex; i++)
			{
				firstMeasureInThisLineIndex = MeasureLineSetActive(scoreObject, firstMeasureInThisLineIndex, i, false);
			}

			if (Application.isEditor && doExportIndividualImages)
			{
				System.IO.Directory.CreateDirectory("Export PDF/images");

				System.IO.File.WriteAllBytes("Export PDF/images/" + (jpgPages.Count) + ".jpg", jpgImage);
			}
		}
		screenShotTaker.Dispose();

		SetActiveObjects(true);
		// Restores the sheet size and reloads the score, since the export changed the live sheet
		// config.
		if (shrinkScore)
		{
			scoreObject.SheetConfig.SheetWidth = sheetContentWidth;
			scoreObject.SheetConfig.SheetPadding = sheetPadding;
			scoreObject.ReloadScore();
		}

		// Save file
		try
		{
			// Should always be A4 sheet size
			PdfDocument pdfDoc = new PdfDocument(A4_Width_Inches, A4_Height_Inches, false);

			for (int i = 0; i < jpgPages.Count; i++)
			{
				// Every page uses the texture size it was taken with.
				pdfDoc.AddImage(jpgPageSizes[i].x, jpgPageSizes[i].y, jpgPages[i], true);
			}

			byte[] pdfDocFinal = pdfDoc.GetFinalDocument();
			saveFolderPath.WriteAllBytes(pdfDocFinal);

			return true;
		}
		catch (System.Exception e)
		{
			InformationDialog.Create(Language.Get("msg-error-write-file") + " " + Language.Get("msg-export-failed"));
			Debug.LogWarning(e.ToString());
		}

		return false;
	}

	private void SetActiveObjects(bool enable)
	{
		foreach (var part in scoreObject.PartObjects)
			part.gameObject.SetActive(enable);

		int measureCount = scoreObject.StaffObjects[0].MeasureObjects.Count;
		int movementLinesCount = scoreObject.StaffObjects[0].StaffBackgroundsParent.childCount;
		for (int staffIndex = 0; staffIndex < scoreObject.StaffObjects.Count; staffIndex++)
		{
			var staff = scoreObject.StaffObjects[staffIndex];
			for (int measureIndex = 0; measureIndex < measureCount; measureIndex++)
				staff.MeasureObjects[measureIndex].gameObject.SetActive(enable);

			// Backgrounds children are movement lines
			for (int movementMeasureIndex = 0; movementMeasureIndex < movementLinesCount; movementMeasureIndex++)
				staff.StaffBackgroundsParent.GetChild(movementMeasureIndex).gameObject.SetActive(enable);
		}
	}

	/// <summary>
	/// Shows or hides one line on every visible staff: its part headers, background and measures.
	/// Part objects are laid out as one block of visible parts per line.
	/// </summary>
	private static int MeasureLineSetActive(ScoreObject scoreObject, int measureIndexOfFirstMeasureInLine, int lineIndex, bool active)
	{
		int visibleParts = 0;
		for (int partIndex = 0; partIndex < scoreObject.Score.Parts.Count; partIndex++)
		{
			var part = scoreObject.Score.Parts[partIndex];
			if (part.IsVisible)
				visibleParts++;
		}

		int result = -1;
		int visibleStavesInFirstPart = 0;
		for (int staffIndex = 0; staffIndex < scoreObject.Score.AllStaves.Count; staffIndex++)
		{
			if (scoreObject.Score.IsStaffVisible(staffIndex) == false)
				continue;

			var staffIndexStruct = scoreObject.Score.CreateStaffIndex(staffIndex);

			if (staffIndexStruct.StaffIndexInPart == 0)
			{
				// One part object per visible part per line; the index is the position in the line
				// block plus the line offset.
				int partIndex = visibleStavesInFirstPart + (visibleParts * lineIndex);
				scoreObject.PartObjects[partIndex].gameObject.SetActive(active);
				visibleStavesInFirstPart++;
			}

			var staff = scoreObject[staffIndex];
			staff.StaffBackgroundsParent.GetChild(lineIndex).gameObject.SetActive(active);

			result = measureIndexOfFirstMeasureInLine;
			// Measures are walked from the given start while they belong to this line; the
			// returned index is where the last staff stopped.
			while (result < staff.MeasureObjects.Count && staff.MeasureObjects[result].IndexOfMeasureLine == lineIndex)
			{
				staff.MeasureObjects[result].gameObject.SetActive(active);
				result++;
			}
		}

		return result;
	}
}
