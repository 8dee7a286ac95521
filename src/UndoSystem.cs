/*
 * Keeps a linear undo/redo history for a music score, plus a private score copy that is kept in
 * step with the last applied history entry. Setup stores that copy and two callbacks that report
 * the current note selection and cursor. Each Add builds a node by comparing the private copy with
 * the caller's edited score, applies the node to the private copy, drops any redo entries and
 * appends the node. Undo and Redo move the index and apply the node both to the caller's score and
 * to the private copy. Unsaved-change tracking compares the current index with the index recorded
 * at the last save.
 */
using System;
using System.Collections.Generic;
using Functional;

public static class UndoSystem
{
    /// <summary>
    /// Reference state that new measure nodes are diffed against; it only changes through node
    /// Redo/Undo calls, so it matches the history position.
    /// </summary>
    private static Score score = null;

    private static List<IUndoHistoryNode> history = null;
    /// <summary>
    /// Index of the last applied node; -1 means nothing can be undone, and entries after it are the
    /// redo stack.
    /// </summary>
    private static int currentHistoryNodeIndex = -1;

    private static Func<List<List<NoteIndex>>> calculateSelectedNoteIndexes = null;
    private static Func<GlobalNoteIndex> getCursorNoteIndex = null;

    /// <summary>
    /// Null means the saved state is no longer reachable in the history, so HasUnsavedChanges
    /// reports true until the next save.
    /// </summary>
    private static int? historyNodeIndexAtLastSave = null;

    public static Score Score => score;

    /// <summary>
    /// Must run before any other member: until then history is null and CanRedo or Add would throw.
    /// It clears all history and stores a separate score built from the argument.
    /// </summary>
    public static void Setup(Score _score,
        Func<List<List<NoteIndex>>> _calculateSelectedNoteIndexes, Func<GlobalNoteIndex> _getCursorNoteIndex)
    {
        score = new Score(_score);

        history = new List<IUndoHistoryNode>();
        currentHistoryNodeIndex = -1;
        // Storing -1 here makes a freshly set up score count as saved, since HasUnsavedChanges
        // compares -1 with -1.
        historyNodeIndexAtLastSave = currentHistoryNodeIndex;

        calculateSelectedNoteIndexes = _calculateSelectedNoteIndexes;
        getCursorNoteIndex = _getCursorNoteIndex;
    }

    public static bool CanUndo() => currentHistoryNodeIndex >= 0;
    public static bool CanRedo() => currentHistoryNodeIndex < history.Count - 1;

    /// <summary>
    /// Callers should check CanUndo first; at index -1 the list indexer throws.
    /// </summary>
    public static IUndoHistoryNode GetUndoNode() => history[currentHistoryNodeIndex];

    public static IUndoHistoryNode GetRedoNode()
    {
        if (CanRedo() == false)
            return null;

        return history[currentHistoryNodeIndex + 1];
    }

    /// <summary>
    /// Requires CanUndo. The parameter hides the static field, so the private copy is reached as
    /// UndoSystem.score. Both scores get the same undo, which keeps later diffs correct.
    /// </summary>
    public static IUndoHistoryNode Undo(Score score)
    {
        var nodeToUndo = history[currentHistoryNodeIndex];
        currentHistoryNodeIndex--;

        nodeToUndo.Undo(score);
        nodeToUndo.Undo(UndoSystem.score);

        return nodeToUndo;
    }

    public static IUndoHistoryNode Redo(Score score)
    {
        // Requires CanRedo; the index moves first so it points at the node being reapplied.
        currentHistoryNodeIndex++;
        var nodeToRedo = history[currentHistoryNodeIndex];

        nodeToRedo.Redo(score);
        nodeToRedo.Redo(UndoSystem.score);

        return nodeToRedo;
    }

    /// <summary>
    /// The node is created and applied to the private copy before the callbacks run, so the
    /// original selection and cursor are read after that step. Null new selection and cursor are
    /// stored as given.
    /// </summary>
    public static void Add(Score score, List<List<MeasureChange>> measureChangesPerStaff, List<List<NoteIndex>> selectedNoteIndexes = null, GlobalNoteIndex? cursorNote = null)
    {
        var node = CreateAndAddMeasureChangesHistoryNode(score, measureChangesPerStaff);

        node.OriginalSelectedNoteIndexes = calculateSelectedNoteIndexes();
        node.OriginalCursorPosition = getCursorNoteIndex();

        node.NewSelectedNoteIndexes = selectedNoteIndexes;
        node.NewCursorPosition = cursorNote;
    }

    /// <summary>
    /// Expands whole-measure selections into note selections. The outer index i is the AllStaves
    /// index. Example: staff 0 selecting measure 2, which has three notes, yields (2,0), (2,1),
    /// (2,2). Notes are counted in the passed, already edited score.
    /// </summary>
    public static void Add(Score score, List<List<MeasureChange>> measureChangesPerStaff, List<List<int>> selectedMeasureIndexes, GlobalNoteIndex? cursorNote)
    {
        var selectedNoteIndexes = new List<List<NoteIndex>>();
        for (var i = 0; i < selectedMeasureIndexes.Count; i++)
        {
            var measureIndexesForStave = selectedMeasureIndexes[i];

            var selectedNotesForStaff = new List<NoteIndex>();
            foreach (var measureIndex in measureIndexesForStave)
            {
                var staff = score.AllStaves[i];
                var measure = staff.Measures[measureIndex];
                for (int j = 0, c = measure.Notes.Count; j < c; j++)
                {
                    selectedNotesForStaff.Add(new NoteIndex(measureIndex, j));
                }
            }

            selectedNoteIndexes.Add(selectedNotesForStaff);
        }

        Add(score, measureChangesPerStaff, selectedNoteIndexes, cursorNote);
    }

    public static void Add(Score score, List<PartOrStaffChange> changes)
    {
        // Part and staff changes carry no selection or cursor data, so only the node is recorded.
        CreateAndAddPartOrStaffChangesHistoryNode(changes);
    }

    /// <summary>
    /// Reverts the edited score instead of recording anything. The node describes the move from the
    /// private copy to the edited score, and undoing it on the edited score puts the changed
    /// measures back to their private-copy state. The history and the private copy are not touched.
    /// </summary>
    public static void DiscardChanges(Score score, List<List<MeasureChange>> measureChangesPerStaff)
    {
        var measureChangesBackToOriginal =
            MeasureChangesHistoryNode.GenerateMeasureChangesHistoryNode(UndoSystem.score, score, measureChangesPerStaff);
        measureChangesBackToOriginal.Undo(score);
    }

    /// <summary>
    /// Called before every append so that a new edit discards redo entries. Example: 5 nodes, index
    /// 1 and save index 3; nodes 2 to 4 are removed, and because 2 &lt;= 3 the saved state is gone,
    /// so the save index becomes null.
    /// </summary>
    public static void DeleteFuture()
    {
        if (currentHistoryNodeIndex < history.Count - 1)
        {
            history.RemoveRange(currentHistoryNodeIndex + 1, history.Count - (currentHistoryNodeIndex + 1));
            
            // A null save index makes this comparison false, so it stays null.
            if (currentHistoryNodeIndex + 1 <= historyNodeIndexAtLastSave)
                historyNodeIndexAtLastSave = null;
        }
    }

    public static bool HasUnsavedChanges()
    {
        if (historyNodeIndexAtLastSave == null)
            return true;

        return historyNodeIndexAtLastSave != currentHistoryNodeIndex;
    }

    /// <summary>
    /// Only null-ness of the argument matters: null marks the state as unsaved-for-good, while any
    /// other value, including the default, records the current index as saved.
    /// </summary>
    public static void SetLastSaveIndex(int? index = -1)
    {
        historyNodeIndexAtLastSave = index == null ? null : currentHistoryNodeIndex;
    }

    private static MeasureChangesHistoryNode CreateAndAddMeasureChangesHistoryNode(Score score,
        List<List<MeasureChange>> measureChangesPerStaff)
    {
        // The private copy is the "before" score and the caller's score is the "after" score; the
        // node then replays the diff on the private copy in AddNodeToHistory.
        var node =
            MeasureChangesHistoryNode.GenerateMeasureChangesHistoryNode(UndoSystem.score, score, measureChangesPerStaff);
        AddNodeToHistory(node);

        return node;
    }

    private static PartOrStaffChangesHistoryNode CreateAndAddPartOrStaffChangesHistoryNode(List<PartOrStaffChange> changes)
    {
        var node = PartOrStaffChangesHistoryNode.GeneratePartOrStaffChangesHistoryNode(changes);
        AddNodeToHistory(node);

        return node;
    }

    private static void AddNodeToHistory(IUndoHistoryNode node)
    {
        //apparently somewhere in the code, *applying* the changes can trigger a call to UndoSystem.Add
        //so we have to apply the changes before we add it into the history, otherwise it will be added twice
        node.Redo(score);

        // Truncating before the append places the new node directly after the current index; the
        // increment then makes it the node Undo will take.
        DeleteFuture();

        history.Add(node);
        currentHistoryNodeIndex++;
    }

    public interface IUndoHistoryNode
    {
        void Undo(Score score);
        void Redo(Score score);
    }

    /// <summary>
    /// Records a batch of structural edits (parts and staves added, deleted, renamed, reordered or
    /// given another instrument). Each change stores both its old and its new data, so one list
    /// serves for both directions.
    /// </summary>
    public class PartOrStaffChangesHistoryNode : IUndoHistoryNode
    {
        private List<PartOrStaffChange> changes = null;

        public void Undo(Score score)
        {
            ApplyChanges(score, changes, areReversedChanges: true);
        }

        public void Redo(Score score)
        {
            ApplyChanges(score, changes, areReversedChanges: false);
        }

        /// <summary>
        /// Redo walks the list forward and Undo walks it backward, so each step is undone against
        /// the same indices it was applied with. Example: add a part at 0, then reorder it from 0
        /// to 2; undo first moves it back from 2 to 0 and then removes index 0.
        /// </summary>
        private void ApplyChanges(Score score, List<PartOrStaffChange> changes, bool areReversedChanges)
        {
            for (var i = 0; i < changes.Count; i++)
            {
                var internalIndex = areReversedChanges ? changes.Count - 1 - i : i;
                var change = changes[internalIndex];

                switch (change.ChangeInfo)
                {
                    // Redo inserts a Part built from the stored new part, and Undo removes the
                    // part at the same index.
                    case PartOrStaffChange.AddInfo<Part> addInfoPart:
                    {
                        if (areReversedChanges == false)
                        {
                            var newPart = new Part(addInfoPart.New);
                            score.Parts.Insert(change.PartIndex, newPart);
                        }
                        else
                        {
                            score.Parts.RemoveAt(change.PartIndex);
                        }
                        break;
                    }
                    // Mirror of the add case: Redo removes the part, and Undo reinserts one built
                    // from the stored old part.
                    case PartOrStaffChange.DeleteInfo<Part> deleteInfoPart:
                    {
                        if (areReversedChanges == false)
                        {
                            score.Parts.RemoveAt(change.PartIndex);
                        }
                        else
                        {
                            var existingPart = new Part(deleteInfoPart.Old);
                            score.Parts.Insert(change.PartIndex, existingPart);
                        }
                        break;
                    }
                    case PartOrStaffChange.RenameInfo rename:
                    {
                        if (areReversedChanges == false)
                        {
                            score.Parts[change.PartIndex].Name = rename.NewCompleteName;
                            score.Parts[change.PartIndex].AbbreviatedName = rename.NewAbbreviatedName;
                        }
                        else
                        {
                            score.Parts[change.PartIndex].Name = rename.OldCompleteName;
                            score.Parts[change.PartIndex].AbbreviatedName = rename.OldAbbreviatedName;
                        }
                        break;
                    }
                    case PartOrStaffChange.ChangeInstrumentInfo changeInstrument:
                    {
                        if (areReversedChanges == false)
                        {
                            score.Parts[change.PartIndex].Name = changeInstrument.NewCompleteName;
                            score.Parts[change.PartIndex].AbbreviatedName = changeInstrument.NewAbbreviatedName;
                            score.Parts[change.PartIndex].Instrument = changeInstrument.NewInstrument;
                        }
                        else
                        {
                            score.Parts[change.PartIndex].Name = changeInstrument.OldCompleteName;
                            score.Parts[change.PartIndex].AbbreviatedName = changeInstrument.OldAbbreviatedName;
                            score.Parts[change.PartIndex].Instrument = changeInstrument.OldInstrument;
                        }
                        break;
                    }
                    // NewIndex is a position in the list after the removal. Example: [A,B,C] with
                    // PartIndex 0 and NewIndex 2 gives [B,C] and then [B,C,A]; the reverse removes
                    // at 2 and inserts at 0, giving [A,B,C].
                    case PartOrStaffChange.ReorderInfo<Part> reorder:
                    {
                        if (areReversedChanges == false)
                        {
                            var partToReorder = new Part(score.Parts[change.PartIndex]);
                            score.Parts.RemoveAt(change.PartIndex);
                            score.Parts.Insert(reorder.NewIndex, partToReorder);
                        }
                        else
                        {
                            var partToReorder = new Part(score.Parts[reorder.NewIndex]);
                            score.Parts.RemoveAt(reorder.NewIndex);
                            score.Parts.Insert(change.PartIndex, partToReorder);
                        }
                        break;
                    }
                    // Staff cases work like the part cases, but inside the part's own staff list
                    // at StaffIndexInPart.
                    case PartOrStaffChange.AddInfo<Staff> addInfoStaff:
                    {
                        if (areReversedChanges == false)
                        {
                            var newStaff = new Staff(addInfoStaff.New);
                            score.Parts[change.PartIndex].Staves.Insert(change.StaffIndexInPart, newStaff);
                        }
                        else
                        {
                            score.Parts[change.PartIndex].Staves.RemoveAt(change.StaffIndexInPart);
                        }
                        break;
                    }
                    case PartOrStaffChange.DeleteInfo<Staff> deleteInfo:
                    {
                        if (areReversedChanges == false)
                        {
                            score.Parts[change.PartIndex].Staves.RemoveAt(change.StaffIndexInPart);
                        }
                        else
                        {
                            var existingStaff = new Staff(deleteInfo.Old);
                            score.Parts[change.PartIndex].Staves.Insert(change.StaffIndexInPart, existingStaff);
                        }
                        break;
                    }
                    case PartOrStaffChange.ReorderInfo<Staff> reorder:
                    {
                        if (areReversedChanges == false)
                        {
                            var staffToReorder = new Staff(score.Parts[change.PartIndex].Staves[change.StaffIndexInPart]);
                            score.Parts[change.PartIndex].Staves.RemoveAt(change.StaffIndexInPart);
                            score.Parts[change.PartIndex].Staves.Insert(reorder.NewIndex, staffToReorder);
                        }
                        else
                        {
                            var staffToReorder = new Staff(score.Parts[change.PartIndex].Staves[reorder.NewIndex]);
                            score.Parts[change.PartIndex].Staves.RemoveAt(reorder.NewIndex);
                            score.Parts[change.PartIndex].Staves.Insert(change.StaffIndexInPart, staffToReorder);
                        }
                        break;
                    }
                }
            }

            // Runs once after the whole batch rather than after each change; the measure nodes
            // index staves through AllStaves.
            score.UpdateAllStavesList();
        }

        /// <summary>
        /// Copies the outer list, so later edits to the caller's list do not change this node's
        /// change sequence.
        /// </summary>
        public static PartOrStaffChangesHistoryNode GeneratePartOrStaffChangesHistoryNode(List<PartOrStaffChange> changes)
        {
            return new PartOrStaffChangesHistoryNode
            {
                changes = new List<PartOrStaffChange>(changes)
            };
        }
    }

    /// <summary>
    /// Records per-staff measure edits along with the measure contents needed to replay them in
    /// either direction. The outer list index in every field is the AllStaves index.
    /// </summary>
    public class MeasureChangesHistoryNode : IUndoHistoryNode
    {
        /// <summary>
        /// Forward changes in application order. Each MeasureIndex is a position in the staff as it
        /// stands after the earlier changes have been applied.
        /// </summary>
        public List<List<MeasureChange>> MeasureChanges = new List<List<MeasureChange>>();
        public List<List<MeasureChange>> ReversedMeasureChanges = null;

        /// <summary>
        /// For each staff, one measure per Delete and per Change, in change order; these are what
        /// the reversed changes insert or restore.
        /// </summary>
        public List<List<Measure>> OriginalMeasures = new List<List<Measure>>();
        /// <summary>
        /// For each staff, one measure per Add and per Change, in change order; these are what Redo
        /// inserts or writes.
        /// </summary>
        public List<List<Measure>> NewMeasures = new List<List<Measure>>();

        /// <summary>
        /// Selection and cursor before and after the edit, filled in by UndoSystem.Add; applying
        /// the node does not use them.
        /// </summary>
        public List<List<NoteIndex>> OriginalSelectedNoteIndexes = null;
        public GlobalNoteIndex? OriginalCursorPosition = null;

        public List<List<NoteIndex>> NewSelectedNoteIndexes = null;
        public GlobalNoteIndex? NewCursorPosition = null;

        public void Undo(Score score)
        {
            // The reversed list is built once on the first undo and then cached.
            // CalculateReverseMeasureChanges rewrites copies of the changes (MeasureChange is a
            // struct), so MeasureChanges keeps the forward changes.
            if (ReversedMeasureChanges == null)
                ReversedMeasureChanges = CalculateReverseMeasureChanges(MeasureChanges);

            ApplyChanges(score, ReversedMeasureChanges, OriginalMeasures);
        }

        public void Redo(Score score)
        {
            ApplyChanges(score, MeasureChanges, NewMeasures);
        }

        /// <summary>
        /// Changes are applied strictly in order because each index depends on the earlier inserts
        /// and removals. Delete takes no stored measure, while Add and Change each take the next
        /// stored measure for that staff. That is why the stored lists hold exactly one entry per
        /// Add or Change of the list being applied.
        /// </summary>
        private void ApplyChanges(Score score, List<List<MeasureChange>> measureChangesPerStaff,
            List<List<Measure>> postChangeMeasures)
        {
            for (var staffIndex = 0; staffIndex < measureChangesPerStaff.Count; staffIndex++)
            {
                var postChangeMeasureIndex = 0;

                var measureChanges = measureChangesPerStaff[staffIndex];
                var staff = score.AllStaves[staffIndex];

                for (int changeIndex = 0; changeIndex < measureChanges.Count; changeIndex++)
                {
                    var change = measureChanges[changeIndex];

                    switch (change.ChangeType)
                    {
                        case MeasureChangeType.Delete:
                            staff.Measures.RemoveAt(change.MeasureIndex);
                            break;
                        case MeasureChangeType.Add:
                            // A new Measure is built from the stored one on each apply, so
                            // repeated undo and redo do not reuse the same stored instance.
                            staff.Measures.Insert(change.MeasureIndex, new Measure(postChangeMeasures[staffIndex][postChangeMeasureIndex]));
                            postChangeMeasureIndex++;
                            break;
                        case MeasureChangeType.Change:
                        case MeasureChangeType.ChangePitchOnly:
                            staff.Measures[change.MeasureIndex] = new Measure(postChangeMeasures[staffIndex][postChangeMeasureIndex]);
                            postChangeMeasureIndex++;
                            break;
                        default:
                            throw new Exception($"Unknown {change.ChangeType.GetType()} {change.ChangeType}");
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots the affected measures of both scores. Indices into the new score are used as
        /// they are. Indices into the original score add indexOffset, which counts deletes minus
        /// adds so far. Example: original [A,B,C] with Delete 1 and then Change 1: B is stored, the
        /// offset becomes 1, then original[2]=C and new[1]=C' are stored. Unknown change types
        /// throw before anything is added to the history.
        /// </summary>
        public static MeasureChangesHistoryNode GenerateMeasureChangesHistoryNode(Score originalScore, Score newScore,
            List<List<MeasureChange>> measureChangesPerStaff)
        {
            var node = new MeasureChangesHistoryNode
            {
                //it is important to create a new change list, since new changes alter the measureChanges instance later on, 
                //which then has unforeseen consequences on the past measureChange lists in this list
                MeasureChanges = new List<List<MeasureChange>>(measureChangesPerStaff.Map(e => new List<MeasureChange>(e)))
            };

            for (var staff = 0; staff < measureChangesPerStaff.Count; staff++)
            {
                var changedOriginalMeasures = new List<Measure>();
                var changedNewMeasures = new List<Measure>();

                var indexOffset = 0;
                for (var i = 0; i < measureChangesPerStaff[staff].Count; i++)
                {
                    var change = measureChangesPerStaff[staff][i];

                    switch (change.ChangeType)
                    {
                        case MeasureChangeType.Delete:
                            changedOriginalMeasures.Add(new Measure(originalScore.AllStaves[staff].Measures[change.MeasureIndex + indexOffset]));
                            indexOffset++;
                            break;
                        case MeasureChangeType.Add:
                            // An added measure has no original counterpart, so only the new side
                            // is stored, and the offset moves the other way.
                            changedNewMeasures.Add(new Measure(newScore.AllStaves[staff].Measures[change.MeasureIndex]));
                            indexOffset--;
                            break;
                        case MeasureChangeType.Change:
                        case MeasureChangeType.ChangePitchOnly:
                            changedOriginalMeasures.Add(new Measure(originalScore.AllStaves[staff].Measures[change.MeasureIndex + indexOffset]));
                            changedNewMeasures.Add(new Measure(newScore.AllStaves[staff].Measures[change.MeasureIndex]));
                            break;
                        default:
                            throw new Exception($"Unknown {change.ChangeType.GetType()} {change.ChangeType}");
                    }
                }

                node.OriginalMeasures.Add(changedOriginalMeasures);
                node.NewMeasures.Add(changedNewMeasures);
            }

            return node;
        }

        /// <summary>
        /// Builds changes that turn the new score back into the original when applied in the same
        /// forward order. Deletes and adds swap, and indices shift by the running offset. Example:
        /// forward Delete 1, Change 1 becomes Add 1 and Change 2; applied to [A,C'], it inserts B
        /// and then restores C at 2, giving [A,B,C].
        /// </summary>
        private static List<List<MeasureChange>> CalculateReverseMeasureChanges(List<List<MeasureChange>> measureChanges)
        {
            var reversedChangesPerStaff = new List<List<MeasureChange>>(measureChanges.Count);

            //the reversed changes will add and remove measures as well, thus creating a lack of indexing in the OriginalMeasures
            //list. This positive or negative indexOffset has to be applied, to compensate for that lack, until the list
            //changes again
            for (var staffIndex = 0; staffIndex < measureChanges.Count; staffIndex++)
            {
                var indexOffset = 0;

                var changes = measureChanges[staffIndex];
                var changesCount = changes.Count;

                reversedChangesPerStaff.Add(new List<MeasureChange>(changesCount));
                for (var i = 0; i < changesCount; i++)
                {
                    var change = changes[i];

                    // The offset is applied before the type flips, so a change uses only the shift
                    // caused by the changes before it.
                    change.MeasureIndex += indexOffset;

                    if (change.ChangeType == MeasureChangeType.Delete)
                    {
                        change.ChangeType = MeasureChangeType.Add;
                        indexOffset++;
                    }
                    else if (change.ChangeType == MeasureChangeType.Add)
                    {
                        change.ChangeType = MeasureChangeType.Delete;
                        indexOffset--;
                    }

                    reversedChangesPerStaff[staffIndex].Add(change);
                }
            }

            return reversedChangesPerStaff;
        }
    }
}
