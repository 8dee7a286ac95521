/*
 * A menu figure carrying a list of note objects, empty by default.
 */
using System.Collections.Generic;

public class DraggableMenuNoteGroup : DraggableMenuFigure {
    public List<NoteObject> NoteObjects = new List<NoteObject>();
}
