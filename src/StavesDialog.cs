using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Instrument = PartInstrumentType;

/// <summary>
/// Edits the parts and staves of a score copy. A part or staff is chosen by clicking its view and
/// an instrument in the library; the buttons then add, delete, move, rename or re-instrument the
/// part, or add, clone, delete or move the staff. Every edit goes through the score's own methods,
/// and their change records reach the caller on confirm in the order they were made. The mute and
/// visible toggles write to the copy's parts directly.
/// </summary>
public class StavesDialog : Dialog
{
    [Header("Staves Dialog")]
    [SerializeField] private ScoreInstrumentView scoreInstrumentViewPrefab;
    [SerializeField] private ScoreInstrumentStaffView scoreInstrumentStaffViewPrefab;
    [SerializeField] private Transform instrumentViewsParent;
    [SerializeField] private LibraryInstrumentView libraryInstrumentViewPrefab;
    [SerializeField] private Transform libraryParent;
    [SerializeField] private InstrumentFamilySprites instrumentFamilySprites;

    private Score score;
    private readonly List<PartOrStaffChange> changes = new List<PartOrStaffChange>();
    private readonly List<ScoreInstrumentView> instrumentViews = new List<ScoreInstrumentView>();
    private int selectedPart;
    private int selectedStaff;
    private Instrument chosenInstrument = Instrument.acoustic_grand_piano;

    public static StavesDialog Create(Score score, Action<List<PartOrStaffChange>> onConfirm, Action onCancel = null,
        bool canBeClosedOnBackgroundClick = true)
    {
        StavesDialog dialog = null;
        dialog = (StavesDialog)Create("Dialogs/Staves Dialog", () => onConfirm(dialog.changes), onCancel,
            canBeClosedOnBackgroundClick);
        if (dialog == null)
            return null;

        dialog.score = score;
        dialog.CreateLibrary();
        dialog.CreateInstrumentViews();
        return dialog;
    }

    public void OnAddPartButtonClick()
    {
        Apply(score.AddPart(chosenInstrument, selectedPart + 1), selectedPart + 1, 0);
    }

    public void OnDeletePartButtonClick()
    {
        // A score keeps at least one part.
        int partCount = score.Parts.Count;
        if (partCount > 1)
            Apply(score.DeletePart(selectedPart), Mathf.Min(selectedPart, partCount - 2), 0);
    }

    public void OnMovePartButtonClick(int direction)
    {
        int newIndex = selectedPart + direction;
        if (newIndex >= 0 && newIndex < score.Parts.Count)
            Apply(score.ReorderPart(selectedPart, newIndex), newIndex, selectedStaff);
    }

    public void OnChangeInstrumentButtonClick()
    {
        Apply(score.ChangeInstrument(selectedPart, chosenInstrument), selectedPart, selectedStaff);
    }

    public void OnRenamePartButtonClick()
    {
        Part part = score.Parts[selectedPart];
        int partIndex = selectedPart;
        PartNameDialog dialog = null;
        dialog = PartNameDialog.Create(part.Name, part.AbbreviatedName, () =>
            Apply(score.RenamePart(partIndex, dialog.PartName, dialog.PartAbbreviatedName), partIndex, selectedStaff));
    }

    /// <summary>
    /// The new staff starts with the clef and key of the selected staff's first measure.
    /// </summary>
    public void OnAddStaffButtonClick()
    {
        Measure first = score.Parts[selectedPart].Staves[selectedStaff][0];
        var staffInfo = new StaffInfo { Clef = new Clef(first.Clef), KeySignature = new KeySignature(first.KeySignature) };
        Apply(score.AddStaff(staffInfo, selectedPart, selectedStaff + 1), selectedPart, selectedStaff + 1);
    }

    public void OnCloneStaffButtonClick()
    {
        Apply(score.CloneStaff(selectedPart, selectedStaff), selectedPart, selectedStaff + 1);
    }

    public void OnDeleteStaffButtonClick()
    {
        // A part keeps at least one staff.
        int staffCount = score.Parts[selectedPart].Staves.Count;
        if (staffCount > 1)
            Apply(score.DeleteStaff(selectedPart, selectedStaff), selectedPart, Mathf.Min(selectedStaff, staffCount - 2));
    }

    public void OnMoveStaffButtonClick(int direction)
    {
        int newIndex = selectedStaff + direction;
        if (newIndex >= 0 && newIndex < score.Parts[selectedPart].Staves.Count)
            Apply(score.ReorderStaff(selectedPart, selectedStaff, newIndex), selectedPart, newIndex);
    }

    private void Apply(PartOrStaffChange change, int partToSelect, int staffToSelect)
    {
        changes.Add(change);
        selectedPart = partToSelect;
        selectedStaff = staffToSelect;
        CreateInstrumentViews();
    }

    private void Select(int partIndex, int staffIndex)
    {
        selectedPart = partIndex;
        selectedStaff = staffIndex;
    }

    private void CreateLibrary()
    {
        foreach (Instrument instrument in Enum.GetValues(typeof(Instrument)))
        {
            LibraryInstrumentView view = Instantiate(libraryInstrumentViewPrefab, libraryParent, false);
            view.Instrument = instrument;
            view.Image.sprite = instrumentFamilySprites.GetInstrumentSprite(instrument);
            view.Name.text = instrument.ToLocalizedName();
            view.GetComponent<Button>().onClick.AddListener(() => chosenInstrument = instrument);
        }
    }

    /// <summary>
    /// One view per part, each with one view per staff, made anew after every edit.
    /// </summary>
    private void CreateInstrumentViews()
    {
        foreach (ScoreInstrumentView oldView in instrumentViews)
            Destroy(oldView.gameObject);
        instrumentViews.Clear();

        for (int partIndex = 0; partIndex < score.Parts.Count; partIndex++)
        {
            Part part = score.Parts[partIndex];
            ScoreInstrumentView view = Instantiate(scoreInstrumentViewPrefab, instrumentViewsParent, false);
            view.Name.text = part.Name;
            view.Instrument = part.Instrument;
            view.SetupToggles(part);
            int viewPartIndex = partIndex;
            view.GetComponent<Button>().onClick.AddListener(() => Select(viewPartIndex, 0));

            for (int staffIndex = 0; staffIndex < part.Staves.Count; staffIndex++)
            {
                ScoreInstrumentStaffView staffView = Instantiate(scoreInstrumentStaffViewPrefab, view.StavesParent, false);
                staffView.Setup(view);
                staffView.Name.text = part.Staves[staffIndex][0].Clef.ClefType.ToLocalizedName();
                view.Staves.Add(staffView);
                staffView.GetComponent<Button>().onClick.AddListener(() => Select(viewPartIndex, staffView.GetIndexInParent()));
            }
            instrumentViews.Add(view);
        }
    }
}
