/*
 * Runs endless randomized edit sessions against the first staff of a fresh score and saves a log
 * to reproduce the run whenever an error or exception is logged. Unity runs Start as a coroutine;
 * each round clears the action history, resets the stop flag and calls TestRandomActions for 1000
 * steps. Each step picks a weighted action, records deferred descriptions in prints, applies the
 * edit and records a snapshot of the score. OnLogMessageReceived builds those descriptions only
 * when an error arrives, writes them with the current score to a timestamped file and sets
 * forceStopTests, which ends the running round; the next round starts 0.1 s later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Functional;
using UnityEngine;

public class ChordsAndTiesRandomTester : MonoBehaviour
{
    /// <summary>
    /// Pairs an action with its relative chance of being chosen.
    /// </summary>
    private struct ActionAndWeight
    {
        public ActionType Type;
        public float Weight;
    }

    private enum ActionType
    {
        AddNote,
        AddNoteToChord,
        DeleteNote,
        AddTie,
        Transpose
    }
    
    /// <summary>
    /// Filled once in the constructor; the weights sum to 18, with AddTie at 10 and AddNote and
    /// DeleteNote at 1 each.
    /// </summary>
    private readonly List<ActionAndWeight> actions;

    /// <summary>
    /// Replaced at the start of each round and read by the error handler, so a log holds the score
    /// as it stood when the error arrived.
    /// </summary>
    private Score score;

    /// <summary>
    /// Set by the error handler to end the running round early; Start clears it before the next
    /// round.
    /// </summary>
    private bool forceStopTests;

    /// <summary>
    /// History of the current round as deferred text builders: action names, their arguments and
    /// score snapshots, in the order they happened. The strings are produced only when an error
    /// needs them.
    /// </summary>
    private List<Func<string>> prints;

    public IEnumerator Start()
    {
        // Subscribed before the first round so errors from every round reach the handler; the
        // one-second wait then delays the first round.
        Application.logMessageReceived += OnLogMessageReceived;
        yield return new WaitForSeconds(1);
        while (true)
        {
            prints.Clear();
            forceStopTests = false;
            // An exception thrown by an edit goes through Debug.LogException, which reaches
            // OnLogMessageReceived as LogType.Exception and so gets written to a file; the loop
            // then carries on with a new round.
            try
            { 
                TestRandomActions(1000);
            } 
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            yield return new WaitForSeconds(.1f);
        }
    }

    private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        // Warnings and plain logs are ignored, including the handler's own Debug.Log at the end,
        // so it does not trigger itself.
        if (type != LogType.Error && type != LogType.Exception)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < prints.Count; i++)
        {
            sb.AppendLine(prints[i]());
        }

        const string logsFolder = "Error logs for Chords & Ties";
        Directory.CreateDirectory(logsFolder);
        // Milliseconds in the name keep two errors within the same second from overwriting each
        // other's file.
        var fileName = "error log (" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.fff") + ").txt";
        var path = logsFolder + "/" + fileName;
        // Layout: error type and message, stack trace, the step-by-step history, then the current
        // score.
        var errorLogText = $"[{type}] {logString}\n\n{stackTrace}\n\n\n\n{sb}\n\n\n\n{score.ToStringButNotReally()}";
        File.WriteAllText(path, errorLogText);
        Debug.Log($"<color=red>finished with errors! (saved to {path}</color>");
        // Ends the loop in TestRandomActions at its next condition check.
        forceStopTests = true;
    }

    public ChordsAndTiesRandomTester()
    {
        actions = new List<ActionAndWeight>
        {
            new ActionAndWeight
            {
                Type = ActionType.AddNote,
                Weight = 1
            },
            new ActionAndWeight
            {
                Type = ActionType.AddNoteToChord,
                Weight = 3
            },
            new ActionAndWeight
            {
                Type = ActionType.DeleteNote,
                Weight = 1
            },
            new ActionAndWeight
            {
                Type = ActionType.AddTie,
                Weight = 10
            },
            new ActionAndWeight
            {
                Type = ActionType.Transpose,
                Weight = 3
            }
        };
        prints = new List<Func<string>>();
    }

    private void TestRandomActions(int numberOfActions)
    {
        // Each round starts from a newly initialized score whose first staff is reduced to one
        // default measure, so every run has the same starting point.
        score = Score.GetInitializedScore();
        var totalWeight = actions.Sum(a => a.Weight);
        var random = new System.Random();
        var selections = new StaffSelections();
        var staff = score.AllStaves[0];
        staff.Measures = new List<Measure> {CreateDefaultMeasure()};
        for (var i = 0; i < numberOfActions && !forceStopTests; i++)
        {
            var action = WeightedRandom.Choose(actions, a => a.Weight, totalWeight);
            // Each step logs its action name first; the case below adds its arguments.
            prints.Add(() => action.Type.ToString());
            switch (action.Type)
            {
              case ActionType.AddNote:
              {
                  // The new note is placed at the start time of a randomly drawn existing note.
                  var index = GetRandomNoteIndex(score, random);
                  var time = score.AllStaves[0].Measures[index.MeasureIndex].CalculateTimeOfNoteAt(index.NoteIndexInMeasure);
                  var note = GenerateRandomNote(random);
                  prints.Add(() => "Add note at " + index);
                  score.AllStaves[0].ReplaceAtTimeWithOverflow(index.MeasureIndex, time, new List<Note> {note}, new List<float> {0});
                  break;
              }
              case ActionType.AddNoteToChord:
              {
                  selections.DeselectAll();
                  // Picks one or two notes, since the upper bound of Next is exclusive; the two
                  // draws can land on the same note.
                  SelectRandomNotes(score, selections, random, random.Next(1, 3));
                  var selectedNoteIndexes = new List<NoteIndex>(selections.IterateSelectedNoteIndexes());
                  prints.Add(() => "Add chord note at " + selectedNoteIndexes.ToStringAllElements(" | "));
                  foreach (var index in selectedNoteIndexes)
                  {
                      var note = score.AllStaves[0].Measures[index.MeasureIndex].Notes[index.NoteIndexInMeasure];
                      Note editedNote;
                      // A rest becomes a chord built from a random pitch at the rest's length, a
                      // single note becomes a chord built from new Note(note), and an existing
                      // chord goes through new Note(note); one more random pitch is then added in
                      // every case.
                      if (!note.IsChord)
                      {
                          if (note.IsRest)
                          {
                              editedNote = Note.CreateChordedNote(GenerateRandomNoteInChord(random, note));
                          }
                          else
                          {
                              editedNote = Note.CreateChordedNote(new Note(note));
                          }
                      }
                      else
                      {
                          editedNote = new Note(note);
                      }

                      var newChordNote = GenerateRandomNoteInChord(random, note);
                      editedNote.AddToChord(newChordNote);
                      // The edited chord replaces the original note at that note's start time.
                      var time = score.AllStaves[0].Measures[index.MeasureIndex].CalculateTimeOfNoteAt(index.NoteIndexInMeasure);
                      score.AllStaves[0].ReplaceAtTimeWithOverflow(index.MeasureIndex, time, new List<Note> {editedNote}, new List<float> {0});
                  }
                  break;
              }
              case ActionType.DeleteNote:
              {
                  var randomNoteIndex = GetRandomNoteIndex(score, random);
                  prints.Add(() => "Delete note at " + randomNoteIndex);
                  // For a note outside a chord, IndexInChord is -1.
                  score.AllStaves[0].DeleteNote(randomNoteIndex.MeasureIndex, randomNoteIndex.NoteIndexInMeasure, randomNoteIndex.IndexInChord);
                  break;
              }
              case ActionType.AddTie:
              {
                  var randomNoteIndex1 = GetRandomNoteIndex(score, random);
                  var randomNoteIndex2 = GetRandomNoteIndex(score, random);
                  // Orders the pair so the first index never comes after the second; two draws of
                  // the same note are left as they are and reach PlaceTie that way.
                  if (randomNoteIndex2.ComesBefore(randomNoteIndex1))
                  {
                      var temp = randomNoteIndex1;
                      randomNoteIndex1 = randomNoteIndex2;
                      randomNoteIndex2 = temp;
                  }
                  prints.Add(() => "Place tie at " + randomNoteIndex1 + " | " + randomNoteIndex2);
                  score.AllStaves[0].PlaceTie(randomNoteIndex1, randomNoteIndex2);
                  break;
              }
              case ActionType.Transpose:
              {
                  selections.DeselectAll();
                  // Selects one to five notes and shifts them by -12 to 12 semitones, both ends
                  // and zero included.
                  SelectRandomNotes(score, selections, random, random.Next(1, 6));
                  var selectedIndexes = new List<NoteIndex>(selections.IterateSelectedNoteIndexesIncludingNotesInChords());
                  var transposeAmount = random.Next(-12, 13);
                  prints.Add(() => $"Transpose notes by {transposeAmount} semitones at " + selectedIndexes.ToStringAllElements(" | "));
                  score.AllStaves[0].Transpose(selectedIndexes, transposeAmount, true);
                  break;
              }
            }

            // The closure captures a new Score built from the current one after each action rather
            // than the score field, which the handler prints separately as the current state.
            var scoreCopy = new Score(score);
            prints.Add(() => scoreCopy.ToStringButNotReally());
        }

        if (!forceStopTests)
        {
            Debug.Log("<color=green>finished testing</color>");
        }
    }

    /// <summary>
    /// One 4/4 measure at 100 bpm with a treble clef and a major key signature of 0, holding a
    /// single rest of Length(4); the tester resets the staff to this.
    /// </summary>
    public static Measure CreateDefaultMeasure()
    {
        return new Measure
        {
            TimeSignature = new TimeSignature(4, 4),
            Bpm = 100,
            Clef = new Clef(ClefType.Treble, 0),
            KeySignature = new KeySignature(KeySignatureMode.Major, 0),
            Notes = new List<Note>
            {
                new Note {Length = new Length(4), Pitch = null, IsRest = true}
            }
        };
    }

    private static void SelectRandomNotes(Score score, StaffSelections selections, System.Random random, int nNotesToSelect)
    {
        for (int i = 0; i < nNotesToSelect; i++)
        {
            var randomNoteIndex = GetRandomNoteIndex(score, random);
            selections.SelectNote(score.AllStaves[0], randomNoteIndex);
        }
    }

    /// <summary>
    /// Draws a measure, then a note in it, then, for a chord, a member of it; a three-note chord
    /// yields IndexInChord 0, 1 or 2, and any other note gets -1.
    /// </summary>
    private static NoteIndex GetRandomNoteIndex(Score score, System.Random random)
    {
        var randomMeasureIndex = random.Next(score.AllStaves[0].Measures.Count);
        var measure = score.AllStaves[0].Measures[randomMeasureIndex];
        var randomNoteIndex = random.Next(measure.Notes.Count);
        var note = measure.Notes[randomNoteIndex];
        var indexInChord = note.IsChord ? random.Next(note.ChordNotes.Count) : -1;
        return new NoteIndex(randomMeasureIndex, randomNoteIndex, indexInChord);
    }

    private static Note GenerateRandomNote(System.Random random)
    {
        return new Note
        {
            Length = GenerateRandomLength(random),
            Pitch = GenerateRandomPitch(random),
            IsRest = false
        };
    }

    /// <summary>
    /// The added pitch takes the length of the note it joins, so chord members share one duration.
    /// </summary>
    private static Note GenerateRandomNoteInChord(System.Random random, Note note)
    {
        return new Note
        {
            Length = new Length(note.Length),
            Pitch = GenerateRandomPitch(random),
            IsRest = false
        };
    }

    private static Length GenerateRandomLength(System.Random random)
    {
        // Draws LengthType values 4 through 8 and dots about half of them; dotting scales the
        // numeric value by 1.5, so a value of 1 becomes 1.5.
        var type = (LengthType)random.Next(4, 9);
        var dotted = random.Next(2) == 1;
        var numberValue = type.ToFloatValue();
        if (dotted)
        {
            numberValue *= 1.5f;
        }

        return new Length(numberValue, type, dotted, null);
    }

    private static Pitch GenerateRandomPitch(System.Random random)
    {
        // The three arguments are drawn from 1–2, 0–6 and -1–1; the upper bound given to Next is
        // exclusive.
        return new Pitch(random.Next(1, 3), random.Next(0, 7), random.Next(-1, 2));
    }
}
