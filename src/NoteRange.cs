/// <summary>
/// The notes from First to Last of one staff of the score.
/// </summary>
public class NoteRange
{
    public int StaffIndexInScore;
    public NoteIndex First;
    public NoteIndex Last;

    public NoteRange(int staffIndexInScore, NoteIndex first, NoteIndex last)
    {
        StaffIndexInScore = staffIndexInScore;
        First = first;
        Last = last;
    }
}
