using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AppTestEnvironment;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

// PDF and image export: pages come from the screenshot camera (blank here: the engine draws the
// sheet), are encoded as JPG and written one per A4 page.
public class PdfExportTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "pdf-tests-" + Guid.NewGuid().ToString("N"));

	public PdfExportTests()
	{
		Directory.CreateDirectory(folder);
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Directory.Delete(folder, true);
	}

	static Camera NewCamera() => new GameObject("Screenshot Camera").AddComponent<Camera>();

	static byte[] Shot(int width, int height, ImageFormat format)
	{
		var taker = new ScreenshotTakerPlayMode(NewCamera(), width, height);
		byte[] image = taker.TakeScreenShot(format);
		taker.Dispose();
		return image;
	}

	[Fact]
	public void ScreenshotFreesTheCamera()
	{
		Camera camera = NewCamera();
		var taker = new ScreenshotTakerPlayMode(camera, 62, 88);
		taker.TakeScreenShot(ImageFormat.PNG);
		taker.Dispose();

		Assert.False(camera.enabled);
		Assert.Null(camera.targetTexture);
		Assert.Null(RenderTexture.active);
	}

	[Fact]
	public void TwoJpegPagesMakeAPdfOfTwoA4Pages()
	{
		var pdf = new PdfDocument(8.267716f, 11.692914f);
		pdf.AddImage(62, 88, Shot(62, 88, ImageFormat.JPG), true);
		pdf.AddImage(62, 88, Shot(62, 88, ImageFormat.JPG), true);

		byte[] bytes = pdf.GetFinalDocument();
		using var read = PdfPigDocument.Open(bytes, new UglyToad.PdfPig.ParsingOptions { UseLenientParsing = false });
		Assert.Equal(2, read.NumberOfPages);
		// Each cross-reference offset is where its object begins.
		foreach (var entry in read.Structure.CrossReferenceTable.ObjectOffsets)
			Assert.StartsWith(entry.Key.ObjectNumber + " 0 obj", System.Text.Encoding.ASCII.GetString(bytes, (int)entry.Value.Value1, 12));
		foreach (var page in read.GetPages())
		{
			Assert.Equal(595, page.Width);
			Assert.Equal(841, page.Height);
			var image = Assert.Single(page.GetImages());
			Assert.Equal(62, image.WidthInSamples);
			Assert.Equal(88, image.HeightInSamples);
		}
	}

	// The sheet as ScoreObject's redraw leaves it (the drawn sheet needs the prefabs): two parts of one
	// staff each, lines of two measures; in a line the second staff is 300 below the first,
	// lines are 530 high (staves and half a highlight above and below) and 250 apart.
	static ScoreObject DrawnSheet(int lines)
	{
		var part1 = new Part { Staves = new List<Staff> { new Staff() } };
		var part2 = new Part { Staves = new List<Staff> { new Staff() } };
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = new Score(new List<Part> { part1, part2 });
		scoreObject.SheetConfig = new SheetConfig();
		scoreObject.DynamicValuesConfig = new DynamicValuesConfig();
		scoreObject.UpdateStaffObjectIndexLists();

		var staffObjects = new List<StaffObject>();
		for (int staff = 0; staff < 2; staff++)
		{
			var staffObj = new GameObject("Staff").AddComponent<StaffObject>();
			staffObj.StaffBackgroundsParent = new GameObject("Backgrounds").transform;
			staffObj.MeasureObjects = new List<MeasureObject>();
			for (int line = 0; line < lines; line++)
			{
				var background = new GameObject("Background").transform;
				background.SetParent(staffObj.StaffBackgroundsParent, false);
				background.position = new Vector3(0, -285 - 300 * staff - 780 * line, 0);
				for (int i = 0; i < 2; i++)
				{
					var measureObj = new GameObject("Measure").AddComponent<MeasureObject>();
					measureObj.IndexOfMeasureLine = line;
					measureObj.Highlight = measureObj.gameObject.AddComponent<SpriteRenderer>();
					measureObj.Highlight.size = new Vector2(1000, 230);
					staffObj.MeasureObjects.Add(measureObj);
				}
			}
			staffObjects.Add(staffObj);
		}
		var partObjects = new List<PartObject>();
		for (int i = 0; i < 2 * lines; i++)
			partObjects.Add(new GameObject("Part").AddComponent<PartObject>());
		Wire(scoreObject, "staffObjects", staffObjects);
		Wire(scoreObject, "partObjects", partObjects);
		scoreObject.SheetBackgroundTransform = new GameObject("Sheet Background").transform;
		scoreObject.SheetBackgroundTransform.localScale = new Vector3(2160, 6000, 1);
		return scoreObject;
	}

	// A4 at the sheet's width is 3054.9 high, 2694.9 inside the margins: three lines a page (four,
	// were the lines as close as a single staff's).
	[Fact]
	public void ScoreOfFourLinesSplitsIntoTwoA4Pages()
	{
		ScoreObject scoreObject = DrawnSheet(4);
		var exporterObject = new GameObject("Screenshots Exporter");
		exporterObject.SetActive(false);
		var exporter = exporterObject.AddComponent<ScreenshotsExporter>();
		Wire(exporter, "screenshotCamera", exporterObject.AddComponent<Camera>());
		Wire(exporter, "scoreObject", scoreObject);
		exporterObject.SetActive(true);
		string path = Path.Combine(folder, "score.pdf");

		Assert.True(exporter.ExportToPDF(new FileSystemPathWrapper(path)));

		using var read = PdfPigDocument.Open(path);
		Assert.Equal(2, read.NumberOfPages);
		var image = Assert.Single(read.GetPage(2).GetImages());
		Assert.Equal(2480, image.WidthInSamples);
		Assert.Equal(3508, image.HeightInSamples);
		// Every line is shown again after the pages are taken.
		Assert.All(scoreObject.StaffObjects.SelectMany(s => s.MeasureObjects), m => Assert.True(m.gameObject.activeSelf));
		Assert.All(scoreObject.PartObjects, p => Assert.True(p.gameObject.activeSelf));
	}

	// Without a licence the dialog's last three choices (text, audio playback, audio with
	// metronome) stay dimmed and show the trial message; the others export. The dialog is wired as
	// Create wires it from its prefab (not in the repository).
	[Fact]
	public void ExportChoicesPastMidiAreLockedWithoutALicence()
	{
		using var env = new AppTestEnvironment();
		var dialog = new GameObject("Export Choice Dialog").AddComponent<ExportChoiceDialog>();
		var buttons = new Button[8];
		var graphics = new Image[8];
		for (int i = 0; i < buttons.Length; i++)
		{
			graphics[i] = new GameObject("Choice").AddComponent<Image>();
			buttons[i] = new GameObject("Button").AddComponent<Button>();
			buttons[i].transform.SetParent(graphics[i].transform, false);
		}
		var chosen = new List<ExportType>();
		Wire(dialog, "exportChoiceButtons", buttons);
		Wire(dialog, "onExportOptionClicked", (Action<ExportType>)chosen.Add);
		typeof(ExportChoiceDialog).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);

		foreach (Button button in buttons)
			button.onClick.Invoke();

		Assert.Equal(new[] { ExportType.PDF, ExportType.PDFWithFaces, ExportType.MusicXML, ExportType.CompressedMusicXML, ExportType.Midi }, chosen);
		Assert.Equal(3, env.Log.Count(m => m.Contains(Language.Get("trial-export-unavailable"))));
		Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f, .5f, .5f, .5f }, graphics.Select(g => g.color.a));
	}
}
