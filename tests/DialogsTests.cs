using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AppTestEnvironment;

public class DialogsTests : IDisposable
{
	const BindingFlags Fields = BindingFlags.NonPublic | BindingFlags.Instance;

	public DialogsTests()
	{
		EngineLoop.Reset();
		Language.Load(LanguageZone.en_gb, false);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Fields).GetValue(target);

	static GameObject Ui(string name) => new GameObject(name, typeof(RectTransform));

	// A spinner as its prefab would hold it: the field and the four step buttons.
	static NumberSpinner NumberSpinner()
	{
		var spinner = Ui("Number Spinner").AddComponent<NumberSpinner>();
		Wire(spinner, "numberInputText", spinner.gameObject.AddComponent<TMP_InputField>());
		foreach (string button in new[] { "minusButton", "plusButton", "leftButton", "rightButton" })
			Wire(spinner, button, Ui(button));
		return spinner;
	}

	static TextSpinner TextSpinner()
	{
		var spinner = Ui("Text Spinner").AddComponent<TextSpinner>();
		Wire(spinner, "spinnerText", spinner.gameObject.AddComponent<TextMeshProUGUI>());
		return spinner;
	}

	static void Step(NumberSpinner spinner, int times)
	{
		for (int i = 0; i < Math.Abs(times); i++)
		{
			if (times > 0) { spinner.OnPlusButtonDown(); spinner.OnPlusButtonUp(); }
			else { spinner.OnMinusButtonDown(); spinner.OnMinusButtonUp(); }
		}
	}

	static string Shown(NumberSpinner spinner) => Get<TMP_InputField>(spinner, "numberInputText").text;

	// The help CSV ships with its three header rows and its entries; every link in it names a
	// text key whose English text is the linked word, which help mode searches for.
	[Fact]
	public void HelpDataReadsTheShippedHelpCsv()
	{
		var help = new HelpData();
		help.Load();

		Assert.Equal(4, help.SheetLength);
		Assert.Equal("side-menu", help.GetId(0));
		Assert.Equal("", help.GetImagesRTFCode(0));
		Assert.StartsWith("The side menu holds the score's file commands. <link=\"new\">New</link> starts", help.Get(0));
		Assert.EndsWith("closes the app, asking first whether to save the changes.", help.Get(0));
		Assert.Equal("help", help.GetId(3));

		var links = Enumerable.Range(0, help.SheetLength)
			.SelectMany(i => Regex.Matches(help.Get(i), "<link=\"([^\"]+)\">([^<]+)</link>").Cast<Match>()).ToList();
		Assert.True(links.Count > 20);
		Assert.All(links, link => Assert.Equal(link.Groups[2].Value, Language.Get(link.Groups[1].Value)));
	}

	// The help shows the shipped entries; a search finds every mention of the words (letter case
	// ignored) with the link it sits in, highlights each, and moving to one marks it and scrolls
	// the text to it.
	[Fact]
	public void HelpSearchFindsEachMentionWithItsLink()
	{
		var dialog = Ui("Help Dialog");
		dialog.SetActive(false);
		var controller = dialog.AddComponent<HelpController>();
		var view = Ui("Scroll View");
		view.transform.SetParent(dialog.transform, false);
		((RectTransform)view.transform).sizeDelta = new Vector2(400, 100);
		var scrollRect = view.AddComponent<ScrollRect>();
		var text = Ui("Help Text");
		text.transform.SetParent(view.transform, false);
		var helpText = text.AddComponent<TextMeshProUGUI>();
		scrollRect.content = helpText.rectTransform;
		var highlight = Ui("Highlight");
		highlight.AddComponent<UISimpleQuad>();
		Wire(controller, "helpText", helpText);
		Wire(controller, "scrollRect", scrollRect);
		Wire(controller, "highlightPrefab", highlight);
		dialog.SetActive(true);
		helpText.rectTransform.sizeDelta = new Vector2(4000, helpText.preferredHeight);

		var search = controller.SearchFor(Language.Get("save"));
		while (search.MoveNext()) { }
		var found = controller.OccurrencesList;
		controller.MoveToOccurrence(1);

		Assert.StartsWith("The side menu", helpText.text);
		Assert.Equal(new[] { "save", "save-copy", null }, found.Select(o => o.LinkID));
		Assert.Equal(new[] { "Save", "Save", "save" }, found.Select(o => o.Text));
		Assert.All(found, o => Assert.Single(o.highlightGraphics));
		Assert.NotEqual(found[0].highlightGraphics[0].color, found[1].highlightGraphics[0].color);

		controller.MoveToEntry(3);
		float atHelpEntry = scrollRect.verticalNormalizedPosition;
		controller.MoveToEntry(0);
		Assert.True(scrollRect.verticalNormalizedPosition > atHelpEntry);
	}

	// In help mode a tap on a control reports the control under the blocker instead of pressing
	// it; a control listed as allowed gets the click and no help; a tap on nothing reports nothing.
	[Fact]
	public void HelpModeBlockerReportsTheControlUnderIt()
	{
		var canvas = Ui("Canvas");
		canvas.AddComponent<Canvas>();
		var raycaster = canvas.AddComponent<CustomGraphicRaycaster>();
		GameObject Control(string name, float x, float size)
		{
			var control = Ui(name);
			control.transform.SetParent(canvas.transform, false);
			((RectTransform)control.transform).sizeDelta = new Vector2(size, size);
			control.transform.position = new Vector3(x, size / 2);
			control.AddComponent<Image>();
			return control;
		}
		int playClicks = 0, undoClicks = 0;
		var play = Control("Play", 50, 100);
		play.AddComponent<Button>().onClick.AddListener(() => playClicks++);
		var undo = Control("Undo", 200, 100);
		undo.AddComponent<Button>().onClick.AddListener(() => undoClicks++);
		var blockerImage = Control("Blocker", 500, 1000);
		var blocker = blockerImage.AddComponent<HelpModeBlocker>();
		Wire(blocker, "mainBlocker", blockerImage.GetComponent<Image>());
		Wire(blocker, "customGraphicRaycaster", raycaster);
		Wire(blocker, "allowThroughBlocker", new[] { new HelpMode_AllowThroughBlocker
			{ GameObject = undo, AllowedEventTypes = HelpModeEventType.PointerClick, TriggerHelpModeEvent = false } });
		var hits = new List<GameObject>();
		blocker.HitObjectEvent += (hit, eventData) => hits.Add(hit);

		foreach (float x in new[] { 50f, 200f, 600f })
		{
			var tap = new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(x, 50) };
			blocker.OnPointerDown(tap);
			EngineLoop.RunFrame();
			blocker.OnPointerUp(tap);
		}

		Assert.Equal(new[] { play, null }, hits);
		Assert.Equal((0, 1), (playClicks, undoClicks));
		Assert.True(blockerImage.GetComponent<Image>().raycastTarget);
	}

	// The lower time-signature number doubles and halves; past the top it wraps to the bottom and
	// back; a typed number that isn't a power of two becomes 4, a typed decimal is cut.
	[Fact]
	public void TimeSignatureSpinnersStepByTheirRules()
	{
		NumberSpinner upper = NumberSpinner(), lower = NumberSpinner();
		SheetConfigSpinners.ConfigTimeSignatureSpinners(upper, lower, 3, 4);
		var seen = new List<int>();
		lower.OnValueChanged += seen.Add;

		Step(lower, 3);
		Assert.Equal(new[] { 8, 16, 32 }, seen);
		Step(lower, 1);
		Assert.Equal(1, lower.CurrentNumber);
		Step(lower, -1);
		Assert.Equal(32, lower.CurrentNumber);

		lower.OnNumberEndEdit("6");
		Assert.Equal(4, lower.CurrentNumber);
		upper.OnNumberEndEdit("7.9");
		Assert.Equal(7, upper.CurrentNumber);
		upper.OnNumberEndEdit("x");
		Assert.Equal("7", Shown(upper));
		upper.OnNumberEndEdit("40");
		Assert.Equal(32, upper.CurrentNumber);
	}

	// A step past the top of the tempo range lands on the top first and wraps only from there;
	// holding the button repeats the step after its delay until it is let go.
	[Fact]
	public void TempoSpinnerClampsWrapsAndRepeatsWhileHeld()
	{
		NumberSpinner tempo = NumberSpinner();
		SheetConfigSpinners.ConfigTempoSpinner(tempo, 900);
		Assert.Equal(500, tempo.CurrentNumber);
		Step(tempo, 1);
		Assert.Equal(1, tempo.CurrentNumber);

		SheetConfigSpinners.ConfigTempoSpinner(tempo, 120);
		tempo.OnPlusButtonDown();
		EngineLoop.RunFrames(20);
		Assert.Equal(121, tempo.CurrentNumber);
		EngineLoop.RunFrames(40);
		tempo.OnPlusButtonUp();
		int held = tempo.CurrentNumber;
		EngineLoop.RunFrames(30);

		Assert.InRange(held, 125, 135);
		Assert.Equal(held, tempo.CurrentNumber);
	}

	// The clef spinner offers only Treble, Alto and the measure's own clef, wrapping both ways; its
	// index plus the returned offset is the ClefType (as ClefDialog reads it). The octave spinner
	// shows its three values by name.
	[Fact]
	public void ClefSpinnersOfferTrebleAltoAndTheStartClef()
	{
		TextSpinner clef = TextSpinner();
		NumberSpinner octave = NumberSpinner();
		int offset = 0;
		SheetConfigSpinners.ConfigClefSpinners(clef, octave, ref offset, ClefType.Bass, -1);
		ClefType Chosen() => (ClefType)(clef.CurrentIndex + offset);

		var forward = new List<ClefType>();
		for (int i = 0; i < 3; i++)
		{
			clef.OnPlusButtonDown();
			clef.OnPlusButtonUp();
			forward.Add(Chosen());
		}
		clef.OnMinusButtonDown();
		clef.OnMinusButtonUp();

		Assert.Equal(new[] { ClefType.Alto, ClefType.Treble, ClefType.Bass }, forward);
		Assert.Equal(ClefType.Treble, Chosen());
		Assert.Equal("Treble clef", Get<TMP_Text>(clef, "spinnerText").text);
		Assert.Equal("Octave lower", Shown(octave));
		Step(octave, 2);
		Assert.Equal("Octave higher", Shown(octave));
		Step(octave, 1);
		Assert.Equal(-1, octave.CurrentNumber);
	}

	// Fifths from -7 to 7 read as flats, none or sharps, singular or plural; the mode spinner
	// starts at the given mode.
	[Fact]
	public void KeySignatureSpinnersNameTheAccidentals()
	{
		TextSpinner mode = TextSpinner();
		NumberSpinner fifths = NumberSpinner();
		var changed = new List<int>();
		SheetConfigSpinners.ConfigKeySignatureSpinners(mode, fifths, KeySignatureMode.Minor, -2, null, changed.Add);

		Assert.Equal((int)KeySignatureMode.Minor, mode.CurrentIndex);
		Assert.Equal("2 Flats", Shown(fifths));
		Step(fifths, 1);
		Assert.Equal("1 Flat", Shown(fifths));
		Step(fifths, 1);
		Assert.Equal("None", Shown(fifths));
		Step(fifths, 2);
		Assert.Equal("2 Sharps", Shown(fifths));
		Assert.Equal(new[] { -1, 0, 1, 2 }, changed);
	}

	// The file browser built as its prefab holds it, opened on a folder of its own.
	sealed class Browser : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "dialogs-browser-" + Guid.NewGuid().ToString("N"));
		public readonly FileBrowserDialog Dialog;
		public readonly Button Back, Forward, Up;
		public readonly TMP_InputField Path_, FileName;
		public readonly TMP_Dropdown Types;

		public Browser(bool isExport = false)
		{
			Directory.CreateDirectory(Path.Combine(Root, "b-dir"));
			Directory.CreateDirectory(Path.Combine(Root, "a-dir", "inner"));
			File.WriteAllText(Path.Combine(Root, "c.xml"), new string('c', 10));
			File.WriteAllText(Path.Combine(Root, "b.xml"), new string('b', 20));
			File.WriteAllText(Path.Combine(Root, "a.mid"), "a");
			File.WriteAllText(Path.Combine(Root, ".hidden.xml"), "h");

			Dialog = Ui("File Browser Dialog").AddComponent<FileBrowserDialog>();
			GameObject Child(string name) { var o = Ui(name); o.transform.SetParent(Dialog.transform, false); return o; }
			T Add<T>(string field, string name) where T : Component { var c = Child(name).AddComponent<T>(); Wire(Dialog, field, c); return c; }

			FileBrowserColumn Column(GameObject parent, FileBrowserColumnType type)
			{
				var cell = Ui(type.ToString());
				cell.transform.SetParent(parent.transform, false);
				var column = cell.AddComponent<FileBrowserColumn>();
				Wire(column, "columnType", type);
				Wire(column, "layoutElement", cell.AddComponent<LayoutElement>());
				Wire(column, "text", cell.AddComponent<TextMeshProUGUI>());
				return column;
			}

			var header = Add<FileBrowserHeader>("header", "Header");
			Wire(header, "columns", new List<FileBrowserColumn> { Column(header.gameObject, FileBrowserColumnType.Name), Column(header.gameObject, FileBrowserColumnType.Size) });
			Wire(header, "layoutElement", header.gameObject.AddComponent<LayoutElement>());
			Wire(header, "sortArrow", Child("Sort Arrow").AddComponent<Image>());

			var template = Child("Line").AddComponent<FileBrowserLine>();
			Wire(template, "columns", new List<FileBrowserColumn> { Column(template.gameObject, FileBrowserColumnType.Name), Column(template.gameObject, FileBrowserColumnType.Size) });
			Wire(template, "background", template.gameObject.AddComponent<Image>());
			template.gameObject.SetActive(false);
			Wire(Dialog, "lineTemplate", template);
			Wire(Dialog, "fileBrowserLines", new List<FileBrowserLine>());

			Path_ = Add<TMP_InputField>("pathInputField", "Path");
			FileName = Add<TMP_InputField>("fileNameInputField", "File Name");
			Types = Add<TMP_Dropdown>("fileTypesDropdown", "File Types");
			Add<TextMeshProUGUI>("accessDeniedText", "Access Denied").gameObject.SetActive(false);
			Back = Add<Button>("backButton", "Back");
			Forward = Add<Button>("forwardButton", "Forward");
			Up = Add<Button>("upButton", "Up");
			Add<Button>("confirmButton", "Confirm");
			Add<Slider>("verticalSlider", "Vertical");
			Add<Slider>("horizontalSlider", "Horizontal");
			Wire(Dialog, "contentTransform", Child("Content").transform);
			Wire(Dialog, "viewportTransform", Child("Viewport").transform);

			Wire(Dialog, "isExport", isExport);
			var filters = new List<ExtensionFilter> { new ExtensionFilter("MusicXML", "xml", "musicxml"), new ExtensionFilter("All files") };
			typeof(FileBrowserDialog).GetMethod("Setup", Fields).Invoke(Dialog, new object[] { Root, "score", -1f, -1f, filters, new FileBrowserIcons() });
		}

		// The names the shown lines hold, top to bottom.
		public string[] Names => Get<List<FileBrowserLine>>(Dialog, "fileBrowserLines")
			.Where(line => line.gameObject.activeSelf)
			.Select(line => line.DirectoryInfo?.Name ?? line.FileInfo.Name).ToArray();

		public FileBrowserLine Line(string name) => Get<List<FileBrowserLine>>(Dialog, "fileBrowserLines")
			.First(line => line.gameObject.activeSelf && (line.DirectoryInfo?.Name ?? line.FileInfo.Name) == name);

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}

	// Folders first, then the files of the chosen type (hidden ones never), in the header's order;
	// "All files" lists the rest too.
	[Fact]
	public void FileBrowserSortsAndFiltersTheFolder()
	{
		using var browser = new Browser();

		Assert.Equal(new[] { "a-dir", "b-dir", "b.xml", "c.xml" }, browser.Names);
		Assert.Equal("score.xml", browser.FileName.text);

		browser.Dialog.SetSortType(FileBrowserColumnType.Name, SortType.Descending);
		Assert.Equal(new[] { "c.xml", "b.xml", "b-dir", "a-dir" }, browser.Names);
		browser.Dialog.SetSortType(FileBrowserColumnType.Size, SortType.Ascending);
		Assert.Equal(new[] { "a-dir", "b-dir", "c.xml", "b.xml" }, browser.Names);
		Assert.Equal("10 B", browser.Line("c.xml").Columns[1].GetComponent<TextMeshProUGUI>().text);

		browser.Types.value = 1;
		Assert.Equal(new[] { "a-dir", "b-dir", "a.mid", "c.xml", "b.xml" }, browser.Names);

		// A refresh after the shown folder went with its parent shows the nearest folder left.
		foreach (string folder in new[] { "a-dir", "a-dir", "inner", "inner" })
			browser.Line(folder).OnPointerClick(null);
		Directory.Delete(Path.Combine(browser.Root, "a-dir"), true);
		browser.Types.value = 0;
		Assert.Equal(browser.Root, browser.Path_.text);
	}

	// A double click opens a folder; back and forward walk the history and are enabled only where
	// there is somewhere to go; a folder gone since is dropped from the history; going up after
	// going back drops the forward entries.
	[Fact]
	public void FileBrowserHistoryGoesBackAndForward()
	{
		using var browser = new Browser();
		string aDir = Path.Combine(browser.Root, "a-dir");
		Assert.False(browser.Back.interactable);

		FileBrowserLine line = browser.Line("a-dir");
		line.OnPointerClick(null);
		Assert.True(line.IsSelected);
		line.OnPointerClick(null);
		Assert.Equal(aDir, browser.Path_.text);
		Assert.Equal(new[] { "inner" }, browser.Names);
		Assert.True(browser.Back.interactable);
		Assert.False(browser.Forward.interactable);

		browser.Back.onClick.Invoke();
		Assert.Equal(browser.Root, browser.Path_.text);
		Assert.True(browser.Forward.interactable);
		browser.Forward.onClick.Invoke();
		Assert.Equal(aDir, browser.Path_.text);

		browser.Back.onClick.Invoke();
		Directory.Delete(aDir, true);
		browser.Forward.onClick.Invoke();
		Assert.Equal(browser.Root, browser.Path_.text);
		Assert.False(browser.Forward.interactable);

		browser.Line("b-dir").OnPointerClick(null);
		browser.Line("b-dir").OnPointerClick(null);
		browser.Back.onClick.Invoke();
		browser.Up.onClick.Invoke();
		Assert.Equal(Path.GetDirectoryName(browser.Root), browser.Path_.text);
		Assert.False(browser.Forward.interactable);
		Assert.True(browser.Back.interactable);
	}

	// Saving: the name gets the chosen type's extension; an existing file is only overwritten after
	// a question; the dialog closes a frame after the caller reports success, and stays open on
	// failure.
	[Fact]
	public void FileBrowserSaveAsksBeforeOverwritingAndClosesOnSuccess()
	{
		using var env = new AppTestEnvironment();
		using var browser = new Browser(isExport: true);
		var asked = new List<string>();
		Action<bool> report = null;
		Wire(browser.Dialog, "onConfirm", (Action<string, Action<bool>>)((path, done) => { asked.Add(path); report = done; }));
		EngineLoop.RunFrame();
		Button confirm = Get<Button>(browser.Dialog, "confirmButton");

		browser.FileName.text = "b";
		confirm.onClick.Invoke();
		Assert.Empty(asked);
		Assert.Contains(env.Log, m => m.Contains("\"b.xml\" exists already. Overwrite it?"));

		browser.FileName.text = "new";
		confirm.onClick.Invoke();
		report(false);
		EngineLoop.RunFrames(2);
		Assert.True(browser.Dialog != null);
		confirm.onClick.Invoke();
		report(true);
		EngineLoop.RunFrames(2);

		Assert.Equal(Enumerable.Repeat(Path.Combine(browser.Root, "new.xml"), 2), asked);
		Assert.True(browser.Dialog == null);
	}

	// The staves dialog as its prefab holds it, showing the parts of the score under parts.
	static StavesDialog StavesDialogOf(Score score, out Transform parts)
	{
		var dialog = Ui("Staves Dialog").AddComponent<StavesDialog>();
		T Prefab<T>(string name) where T : InstrumentViewBase
		{
			var view = Ui(name).AddComponent<T>();
			view.Name = view.gameObject.AddComponent<TextMeshProUGUI>();
			view.gameObject.AddComponent<Button>();
			return view;
		}
		var partView = Prefab<ScoreInstrumentView>("Part");
		partView.StavesParent = partView.transform;
		Wire(partView, "soundToggle", Ui("Sound").AddComponent<AwesomeToggle>());
		Wire(partView, "visibleToggle", Ui("Visible").AddComponent<AwesomeToggle>());
		parts = Ui("Parts").transform;
		Wire(dialog, "scoreInstrumentViewPrefab", partView);
		Wire(dialog, "scoreInstrumentStaffViewPrefab", Prefab<ScoreInstrumentStaffView>("Staff"));
		Wire(dialog, "instrumentViewsParent", parts);
		Wire(dialog, "score", score);
		typeof(StavesDialog).GetMethod("CreateInstrumentViews", Fields).Invoke(dialog, null);
		return dialog;
	}

	// The staves dialog edits its score copy through the score's own methods, one change record
	// per edit in order, and shows one view per part with one view per staff; the last part and
	// a part's last staff can't be deleted.
	[Fact]
	public void StavesDialogRecordsEachEditAndShowsTheParts()
	{
		var score = ScoreProjectManager.CreateEmptyScore(new ScoreConfigData { Instruments = { PartInstrumentType.violin } });
		var dialog = StavesDialogOf(score, out var parts);

		dialog.OnDeletePartButtonClick();
		dialog.OnDeleteStaffButtonClick();
		dialog.OnCloneStaffButtonClick();
		dialog.OnMoveStaffButtonClick(-1);
		dialog.OnAddPartButtonClick();
		dialog.OnMovePartButtonClick(-1);

		var changes = Get<List<PartOrStaffChange>>(dialog, "changes");
		Assert.Equal(new[] { PartOrStaffChangeType.AddStaff, PartOrStaffChangeType.ReorderStaff, PartOrStaffChangeType.AddPart,
			PartOrStaffChangeType.ReorderPart }, changes.Select(c => c.ChangeType));
		Assert.Equal(new[] { PartInstrumentType.acoustic_grand_piano, PartInstrumentType.violin }, score.Parts.Select(p => p.Instrument));
		Assert.Equal(new[] { 2, 2 }, score.Parts.Select(p => p.Staves.Count));
		EngineLoop.RunFrame();
		var shown = Enumerable.Range(0, parts.childCount).Select(i => parts.GetChild(i).GetComponent<ScoreInstrumentView>()).ToList();
		Assert.Equal(new[] { score.Parts[0].Name, score.Parts[1].Name }, shown.Select(v => v.Name.text));
		Assert.Equal(new[] { "Treble clef", "Bass clef" }, shown[0].Staves.Select(v => v.Name.text));
	}

	// Deleting the selected part selects the part that took its place, so the next edit changes
	// that one.
	[Fact]
	public void StavesDialogSelectsThePartAfterTheDeletedOne()
	{
		var score = ScoreProjectManager.CreateEmptyScore(new ScoreConfigData { Instruments = { PartInstrumentType.violin, PartInstrumentType.viola, PartInstrumentType.cello } });
		var dialog = StavesDialogOf(score, out var parts);
		parts.GetChild(1).GetComponent<Button>().onClick.Invoke();

		dialog.OnDeletePartButtonClick();
		dialog.OnChangeInstrumentButtonClick();

		Assert.Equal(new[] { PartInstrumentType.violin, PartInstrumentType.acoustic_grand_piano }, score.Parts.Select(p => p.Instrument));
	}
}
