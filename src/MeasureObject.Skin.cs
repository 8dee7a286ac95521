public partial class MeasureObject {
    /// <summary>
    /// A chord is skinned through its chord notes, not through the parent object.
    /// </summary>
    private void ApplySkinToNoteObject(NoteObject noteObj) {
        if (noteObj.Note.IsChord)
            foreach (NoteObject chordNoteObj in noteObj.ChordNoteObjects) {
                ApplySkinToActualNoteObject(chordNoteObj);
            }
        else
            ApplySkinToActualNoteObject(noteObj);

        // The tuplet belongs to the parent note, so it is skinned once per parent and not per
        // chord note.
        if (noteObj.Tuplet != null) {
            noteObj.Tuplet.GetComponent<TupletObject>().Skin(dynamicValuesConfig.Skinner);
        }
    }

    private void ApplySkinToActualNoteObject(NoteObject noteObj) {
        // Colour skins are removed when note colours are off or the sheet is rhythmic; the other
        // parts are skinned either way.
        bool removeColorSkin = !ScoreSettings.Active.UseNoteColors || ScoreSettings.Active.UseRhythmicSheet;
        noteObj.Skin(dynamicValuesConfig.Skinner, dynamicValuesConfig.SkinType, removeColorSkin);
        if (noteObj.Alter != null) {
            noteObj.Alter.Skin(dynamicValuesConfig.Skinner);
        }
        if (noteObj.Dot != null) {
            noteObj.Dot.Skin(dynamicValuesConfig.Skinner);
        }
        if (noteObj.Beams != null) {
            foreach (BeamObject beamObj in noteObj.Beams) {
                beamObj.Skin(dynamicValuesConfig.Skinner);
            }
        }
        if (noteObj.Ties != null) {
            foreach (DecoratorObject tieObj in noteObj.Ties) {
                tieObj.Skin(dynamicValuesConfig.Skinner);
            }
        }
        if (noteObj.Slurs != null) {
            foreach (DecoratorObject slurObj in noteObj.Slurs) {
                slurObj.Skin(dynamicValuesConfig.Skinner);
            }
        }
    }
}
