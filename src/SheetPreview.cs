/*
 * Builds a one-measure preview score from a clef, time signature, key signature and tempo, fills
 * it with a full-measure rest and renders it through the ScoreObject. The rendered objects are
 * moved to the preview layer, their 2D colliders are disabled, and measure number, bars,
 * highlight, notes and background are hidden. CreatePreviewSheet must run before
 * UpdatePreviewSheet, which reads Measure.
 */
using System.Collections.Generic;
using UnityEngine;

public class SheetPreview : MonoBehaviour
{
	[SerializeField] private ScoreObject scoreObject;
	[SerializeField] private string previewLayer = "Sheet 2";
	private int previewLayerInt;

	/// <summary>
	/// Static, so the "Sheet" layer is looked up once for all instances; -1 means not yet looked
	/// up.
	/// </summary>
	private static int sheetLayer = -1;

	public Measure Measure;

	void Awake()
	{
		previewLayerInt = LayerMask.NameToLayer(previewLayer);
		if (sheetLayer < 0)
			sheetLayer = LayerMask.NameToLayer("Sheet");
	}

	public void CreatePreviewSheet(Measure measure)
	{
		CreatePreviewSheet(new Clef(measure.Clef), new TimeSignature(measure.TimeSignature),
			new KeySignature(measure.KeySignature), measure.Bpm);
	}

	public void CreatePreviewSheet(Clef clef, TimeSignature timeSignature, KeySignature keySignature, float bpm)
	{
		Measure = new Measure
		{
			Clef = clef,
			TimeSignature = timeSignature,
			KeySignature = keySignature,
			Bpm = bpm
		};

		// Each call replaces the whole score, and its first staff then holds only this measure.
		scoreObject.Score = Score.GetInitializedScore();

		var staff = scoreObject.Score.AllStaves[0];
		staff.Measures = new List<Measure> { Measure };

		UpdatePreviewSheet();
	}

	public void UpdatePreviewSheet()
	{
		// Add rest note of length of timesignature to new measure
		Measure.Notes = new List<Note>
			{ new Note { IsRest = true, Length = new Length(Measure.TimeSignature.Length()) } };

		Measure.FixRests();

		//Change layer to sheet and update the score, we change layers to avoid score update bugs
		scoreObject.transform.SetLayerRecursively(sheetLayer);
		// Rhythmic-sheet mode is switched off only for this reload and then restored, so the
		// preview draws a normal staff without changing the user's setting.
		bool rhythmicSheet = ScoreSettings.Active.UseRhythmicSheet;
		ScoreSettings.Active.UseRhythmicSheet = false;
		scoreObject.ReloadScore();
		ScoreSettings.Active.UseRhythmicSheet = rhythmicSheet;
		scoreObject.transform.SetLayerRecursively(previewLayerInt);

		foreach (var collider in scoreObject.GetComponentsInChildren<Collider2D>())
			collider.enabled = false;

		// Index 0 is the single measure set in CreatePreviewSheet.
		var staff = scoreObject[scoreObject.Score.GetFirstVisibleStaffIndex(), 0];

		staff.MeasureNumber.gameObject.SetActive(false);
		staff.Bpm.gameObject.SetActive(true);
		staff.StartBar.gameObject.SetActive(false);
		staff.Highlight.gameObject.SetActive(false);

		foreach (var noteObject in staff.NoteObjects)
			noteObject.gameObject.SetActive(false);

		staff.EndBar.gameObject.SetActive(false);

		scoreObject.SheetBackgroundTransform.gameObject.SetActive(false);
	}
}
