/*
 * Plays one staff of a Score as a frame-stepped iterator. PlayScore first resolves a start/end
 * range. It then yields a shared pipe object each frame, and once the consumer has written the
 * elapsed time into it, PlayScore advances a position made of a measure, a note and a time within
 * the measure, raising events as measures and notes begin. The range is held in two forms: meta
 * indexes, where -1 stands for the score's default start or end, and the resolved playingIndexes
 * object exposed to callers. Public methods such as ChangeMeasure, ChangePlayingStartIndex and
 * ForceFixEverything only set fields, which the running iterator reads on its next step. Repeat
 * signs and numbered endings are followed by moving measureIndex back and forward.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Playback range as a measure index plus a time offset inside that measure, in the same units as
/// TimeSignature.Length and note lengths. In the meta copy held by PlayScore any field may be -1,
/// meaning the score's default bound.
/// </summary>
public class PlayingIndexesMultipleStaves
{
	public int StartMeasureIndex;
	public int EndMeasureIndex;
	public float StartMeasureTime;
	public float EndMeasureTime;
	public override string ToString() {
		return $"({StartMeasureIndex}, {StartMeasureTime}) to ({EndMeasureIndex}, {EndMeasureTime})";
	}
}

/// <summary>
/// Yielded at every step by PlayScore. The consumer writes TimeElapsed before resuming, and
/// PlayScore scales it by Bpm/60 into measure time.
/// </summary>
public class SheetPlayerPipeMultipleStaves
{
	public float TimeElapsed;
}

public class SheetPlayerAuxiliarMultipleStaves
{
	/// <summary>
	/// Raised with the measure index and the start and end times to play in that measure; these are
	/// the range times only in the range's first and last measures, and 0 and the full measure
	/// length elsewhere.
	/// </summary>
	public event Action<int, float, float> OnMeasureChange;
	public event Action<int, int, int, float> OnNoteChange;
	/// <summary>
	/// Arguments are staff, measure, note, sounding length in seconds and whether a slur is open;
	/// rests never raise it.
	/// </summary>
	public event Action<int, int, int, float, bool> OnNotePlay;
	public event Action<PlayingIndexesMultipleStaves> OnChangePlayingIndexes;
	public event Action<int, int, int, float> OnChangeCurrentPlayingNote;
	public event Action<int, float, float> OnContinueAfterPause;

	private readonly PlayingIndexesMultipleStaves playingIndexes = new PlayingIndexesMultipleStaves();
	/// <summary>
	/// The live position, written by the PlayScore iterator and also by ChangeMeasure and
	/// FixEverything between steps.
	/// </summary>
	private int measureIndex;
	private int noteIndexInMeasure;
	private float timeInMeasure;
	/// <summary>
	/// Requests from outside that PlayScore picks up on a later step and then clears.
	/// </summary>
	private bool forceChangePlayingMeasure;
	private PlayingIndexesMultipleStaves forceChangeMetaIndexes;
	private bool forceFixEverything;

	public int MeasureIndex => measureIndex;
	public int NoteIndexInMeasure => noteIndexInMeasure;
	public PlayingIndexesMultipleStaves PlayingIndexes => playingIndexes;

	public IEnumerator<SheetPlayerPipeMultipleStaves> PlayScore(Score score, int staffIndexInScore,
		int startMeasureIndex, float startMeasureTime, int endMeasureIndex, float endMeasureTime,
		Func<bool> isPlaying, Func<bool> isLooping)
	{
		//Doing it this way to preserve the playingIndexes object reference
		PlayingIndexesMultipleStaves metaIndexes = new PlayingIndexesMultipleStaves
		{
			StartMeasureIndex = startMeasureIndex, StartMeasureTime = startMeasureTime,
			EndMeasureIndex = endMeasureIndex, EndMeasureTime = endMeasureTime
		};
		FixPlayingIndexesOutsideBounds(score, staffIndexInScore, metaIndexes);
		ConvertToMetaIndexes(score, staffIndexInScore, metaIndexes);
		UpdatePlayingIndexesFromMetaIndexes(score, staffIndexInScore, metaIndexes, playingIndexes);
		OnChangePlayingIndexes?.Invoke(playingIndexes);

		SheetPlayerPipeMultipleStaves pipe = new SheetPlayerPipeMultipleStaves();

		// Before playback starts the iterator idles, yielding every frame, and still honours
		// ForceFixEverything so the range follows score edits made while stopped.
		while (!isPlaying())
		{
			if (forceFixEverything)
			{
				FixEverything(score, staffIndexInScore, metaIndexes, out _, out _, out _);
				forceFixEverything = false;
			}

			yield return pipe;
		}

		// Catches a fix requested in the same frame in which isPlaying turned true.
		if (forceFixEverything)
		{
			FixEverything(score, staffIndexInScore, metaIndexes, out _, out _, out _);
			forceFixEverything = false;
		}

		int indexOfRepeatStart = 0;
		int indexOfNextEndingStart = -1;
		//Get the repeat start if the player was playing inside repeat
		if (playingIndexes.StartMeasureIndex > 0)
		{
			// Walks back from the measure before the start until it meets a repeat end, keeping
			// the furthest repeat start found, so that a start inside a repeated section still
			// knows where to jump back. With repeat starts at 2 and 4 and a start of 6, the result
			// is 2.
			for (int i = playingIndexes.StartMeasureIndex - 1; i >= 0; i--)
			{
				if (score.AllStaves[staffIndexInScore].Measures[i].HasRepeatEnd) break;
				if (score.AllStaves[staffIndexInScore].Measures[i].HasRepeatStart) indexOfRepeatStart = i;
			}
		}

		bool isInsideSlur = false;

		// Each pass of the do-while plays the range once; repeats and ChangeMeasure move
		// measureIndex inside the inner loop.
		do
		{
			measureIndex = playingIndexes.StartMeasureIndex;
			while (measureIndex <= playingIndexes.EndMeasureIndex)
			{
				Measure measure = score.AllStaves[staffIndexInScore].Measures[measureIndex];

				float leftoverOverDuration = 0;

				// On the pass after a repeat end, the first measure that carries an ending number
				// is skipped by jumping to the measure after that repeat end. The marker is then
				// cleared so later endings play.
				if (measure.RepeatEndingNumber > 0 && indexOfNextEndingStart != -1)
				{
					measureIndex = indexOfNextEndingStart;
					indexOfNextEndingStart = -1;
					continue;
				}

				float startOfMeasureTimeToPlay =
					(measureIndex == playingIndexes.StartMeasureIndex) ? playingIndexes.StartMeasureTime : 0;

				float endOfMeasureTimeToPlay = (measureIndex == playingIndexes.EndMeasureIndex)
					? playingIndexes.EndMeasureTime
					: measure.TimeSignature.Length();

				OnMeasureChange?.Invoke(measureIndex, startOfMeasureTimeToPlay, endOfMeasureTimeToPlay);

				float leftoverDuration = 0;
				bool waitForNextNote = false;
				// Only the first measure can start part way through. CalculateNoteIndex finds the
				// note covering that time and whether it is already sounding (waitForNextNote), in
				// which case the note is not struck again.
				noteIndexInMeasure = (measureIndex == playingIndexes.StartMeasureIndex)
					? CalculateNoteIndex(measure, playingIndexes.StartMeasureTime, out leftoverDuration,
						out waitForNextNote, playingIndexes)
					: 0;
				
				timeInMeasure = (measureIndex == playingIndexes.StartMeasureIndex) ? playingIndexes.StartMeasureTime : 0;

				bool reachedEnd = false;
				// Eps keeps float drift from starting an extra step at the measure's end.
				while (timeInMeasure + Measure.Eps < measure.TimeSignature.Length())
				{
					if (!waitForNextNote)
					{
						Note currentNote = measure.Notes[noteIndexInMeasure];
						float currentNoteDuration = currentNote.Length.Value;
						// In the last measure the sounding length is cut at the range end.
						// leftoverOverDuration carries the previous note's overshoot, so a 1-unit
						// note that follows an overshoot of -0.2 gets 0.8, which keeps notes on
						// the grid.
						if (measureIndex == playingIndexes.EndMeasureIndex &&
						    timeInMeasure + currentNoteDuration + leftoverOverDuration >
						    playingIndexes.EndMeasureTime - Measure.Eps)
						{
							leftoverDuration = playingIndexes.EndMeasureTime - timeInMeasure;
						}
						else
						{
							leftoverDuration = leftoverOverDuration + currentNoteDuration;
						}

						OnNoteChange?.Invoke(staffIndexInScore, measureIndex, noteIndexInMeasure, timeInMeasure);
						OnChangeCurrentPlayingNote?.Invoke(staffIndexInScore, measureIndex, noteIndexInMeasure,
							timeInMeasure);

						if (!currentNote.IsRest)
						{
							// End is checked before start, so a note that closes one slur and
							// opens another leaves the slur open.
							if (currentNote.IsEndOfSlur) isInsideSlur = false;
							if (currentNote.IsStartOfSlur) isInsideSlur = true;

							// Length in seconds: 1 unit at 120 Bpm gives 0.5 s.
							OnNotePlay?.Invoke(staffIndexInScore, measureIndex, noteIndexInMeasure,
								leftoverDuration * 60f / measure.Bpm, isInsideSlur);
						}
					}
					else if (measureIndex == playingIndexes.EndMeasureIndex &&
					         timeInMeasure + leftoverDuration > playingIndexes.EndMeasureTime - Measure.Eps)
					{
						leftoverDuration = playingIndexes.EndMeasureTime - timeInMeasure;
					}

					bool didPause = false;
					// Yields one frame per pass until the note's remaining time is used up;
					// outside requests are handled after each yield, before time advances.
					while (leftoverDuration > Measure.Eps)
					{
						yield return pipe;

						if (forceChangePlayingMeasure) break;

						// A new range replaces the meta indexes and forces a full fix, which may
						// move measureIndex, timeInMeasure and measure.
						if (forceChangeMetaIndexes != null)
						{
							metaIndexes = forceChangeMetaIndexes;
							forceFixEverything = true;
							forceChangeMetaIndexes = null;
						}
						
						if (forceFixEverything)
						{
							FixEverything(score, staffIndexInScore, metaIndexes, out leftoverDuration, out waitForNextNote,
								out measure);
							forceFixEverything = false;
						}

						// Time only advances while playing. A paused frame is recorded so that on
						// resume the loop exits and the position is recomputed below, instead of
						// carrying on with old note state.
						if (isPlaying())
						{
							//If it previously paused, don't solve an infinite loop, seek again in update if it is fine
							if (didPause) break;

							float delta = pipe.TimeElapsed * measure.Bpm / 60f;
							leftoverDuration -= delta;
							timeInMeasure += delta;
						}
						else
						{
							didPause = true;
						}
					}

					if (forceChangePlayingMeasure) break;

					// After a pause the note is found again at the current time and the overshoot
					// is dropped, since the paused time was not spent on the note.
					if (didPause)
					{
						OnContinueAfterPause?.Invoke(measureIndex, timeInMeasure, endOfMeasureTimeToPlay);
						noteIndexInMeasure = CalculateNoteIndex(measure, timeInMeasure,
							out leftoverDuration, out waitForNextNote, playingIndexes);
						leftoverOverDuration = 0;
					}
					else
					{
						// The value is at most Eps and usually a negative overshoot, which the
						// next note's length absorbs.
						leftoverOverDuration = leftoverDuration;
						// The index stops at the last note; the time check of the enclosing loop
						// ends the measure.
						if (noteIndexInMeasure < measure.Notes.Count - 1)
						{
							noteIndexInMeasure++;
						}

						waitForNextNote = false;

						// Stops at the range end unless the end measure has a repeat end and the
						// range runs to the measure's full length. In that case the measure
						// finishes normally so that the repeat below is taken.
						if (measureIndex == playingIndexes.EndMeasureIndex &&
						    timeInMeasure + Measure.Eps >= playingIndexes.EndMeasureTime &&
						    (!score.AllStaves[staffIndexInScore].Measures[measureIndex].HasRepeatEnd ||
						     playingIndexes.EndMeasureTime + Measure.Eps < measure.TimeSignature.Length()))
						{
							reachedEnd = true;
							break;
						}
					}
				}

				if (reachedEnd) break;

				// ChangeMeasure has already set measureIndex, so the loop restarts at that measure
				// without incrementing.
				if (forceChangePlayingMeasure)
				{
					forceChangePlayingMeasure = false;
					continue;
				}

				// A repeat jump sets measureIndex to one before its target, and the increment then
				// lands on the target.
				UpdateBasedOnRepeatSections(score, isLooping, playingIndexes, ref measureIndex, ref indexOfRepeatStart,
					ref indexOfNextEndingStart, ref isInsideSlur);
				measureIndex++;
			}
		} while (isLooping());
	}

	/// <summary>
	/// Moves one measure, staying inside the resolved range, and makes PlayScore abandon the
	/// current measure. The new measure starts at time 0 unless it is the range's start measure.
	/// </summary>
	public void ChangeMeasure(bool advance)
	{
		if (advance)
		{
			if (measureIndex < playingIndexes.EndMeasureIndex) measureIndex++;
		}
		else
		{
			if (measureIndex > playingIndexes.StartMeasureIndex) measureIndex--;
		}

		forceChangePlayingMeasure = true;
	}

	/// <summary>
	/// Queues a new start and copies the current resolved end. PlayScore applies it only inside its
	/// per-frame wait loop, that is, once playback has begun.
	/// </summary>
	public void ChangePlayingStartIndex(int startMeasureIndex, float startMeasureTime)
	{
		forceChangeMetaIndexes = new PlayingIndexesMultipleStaves
		{
			StartMeasureIndex = startMeasureIndex, StartMeasureTime = startMeasureTime,
			EndMeasureIndex = playingIndexes.EndMeasureIndex, EndMeasureTime = playingIndexes.EndMeasureTime
		};
	}

	/// <summary>
	/// Same as ChangePlayingStartIndex, but for the end, copying the current resolved start.
	/// </summary>
	public void ChangePlayingEndIndex(int endMeasureIndex, float endMeasureTime)
	{
		forceChangeMetaIndexes = new PlayingIndexesMultipleStaves
		{
			StartMeasureIndex = playingIndexes.StartMeasureIndex, StartMeasureTime = playingIndexes.StartMeasureTime,
			EndMeasureIndex = endMeasureIndex, EndMeasureTime = endMeasureTime
		};
	}

	public void ForceFixEverything()
	{
		forceFixEverything = true;
	}

	/// <summary>
	/// Re-resolves the range, clamps the live position into it and publishes the results. The out
	/// values let PlayScore's wait loop continue from the corrected note.
	/// </summary>
	private void FixEverything(Score score, int staffIndexInScore, PlayingIndexesMultipleStaves metaIndexes,
		out float leftoverDuration, out bool waitForNextNote, out Measure measure)
	{
		UpdatePlayVariables(score, staffIndexInScore, metaIndexes, playingIndexes, ref measureIndex,
			ref timeInMeasure, out noteIndexInMeasure, out leftoverDuration, out waitForNextNote, out measure);
		OnChangePlayingIndexes?.Invoke(playingIndexes);
		OnChangeCurrentPlayingNote?.Invoke(staffIndexInScore, measureIndex, noteIndexInMeasure, timeInMeasure);
	}

	private static void UpdatePlayVariables(Score score, int staffIndexInScore, PlayingIndexesMultipleStaves metaIndexes,
		PlayingIndexesMultipleStaves playingIndexes, ref int measureIndex, ref float timeInMeasure,
		out int noteIndexInMeasure, out float leftoverDuration, out bool waitForNextNote, out Measure measure)
	{
		FixPlayingIndexesOutsideBounds(score, staffIndexInScore, metaIndexes);

		UpdatePlayingIndexesFromMetaIndexes(score, staffIndexInScore, metaIndexes, playingIndexes);

		// Clamps the measure index using staff 0's measure count. The time is clamped to the range
		// end in the end measure and to the measure length elsewhere.
		if (measureIndex > score.AllStaves[0].Measures.Count - 1) measureIndex = score.AllStaves[0].Measures.Count - 1;

		if (measureIndex == playingIndexes.EndMeasureIndex)
		{
			if (timeInMeasure > playingIndexes.EndMeasureTime)
			{
				timeInMeasure = playingIndexes.EndMeasureTime;
			}
		}
		else
		{
			timeInMeasure = Math.Min(timeInMeasure, score.AllStaves[0].Measures[measureIndex].TimeSignature.Length());
		}

		measure = score.AllStaves[staffIndexInScore].Measures[measureIndex];

		noteIndexInMeasure = CalculateNoteIndex(measure, timeInMeasure, out leftoverDuration, out waitForNextNote,
			playingIndexes);
	}

	/// <summary>
	/// Walks note start times to find the note sounding at playCurrentTime. A hit within Eps
	/// returns that note with nothing to wait. Otherwise it returns the note before the first later
	/// start, with leftover time up to that start, or the last note with leftover time up to the
	/// measure end. Example: notes at 0, 1 and 2 with a time of 1.5 give index 1, leftover 0.5,
	/// startsMidNote true. With no notes it returns 0 with no wait.
	/// </summary>
	private static int CalculateNoteIndex(Measure measure, float playCurrentTime, out float leftoverDuration,
		out bool startsMidNote, PlayingIndexesMultipleStaves playingIndexes)
	{
		leftoverDuration = 0;
		startsMidNote = false;
		int index = 0;

		// For a range inside one measure, the end time bounds the last note instead of the full
		// measure length.
		float measureLength = (playingIndexes.StartMeasureIndex == playingIndexes.EndMeasureIndex)
			? playingIndexes.EndMeasureTime
			: measure.TimeSignature.Length();

		float leftoverTimeInMeasureToEnd = measureLength - playCurrentTime;
		
		int measureCount = measure.Notes.Count;
		for (int i = 0; i < measureCount; i++)
		{
			float noteTimeInMeasure = measure.CalculateTimeOfNoteAt(i);
			
			if (noteTimeInMeasure > playCurrentTime - Measure.Eps &&
			    noteTimeInMeasure < playCurrentTime + Measure.Eps)
			{
				leftoverDuration = 0;
				startsMidNote = false;
				index = i;
				break;
			}

			if (noteTimeInMeasure > playCurrentTime)
			{
				leftoverDuration = noteTimeInMeasure - playCurrentTime;
				startsMidNote = true;
				index = i - 1;
				break;
			}

			leftoverDuration = leftoverTimeInMeasureToEnd;
			startsMidNote = true;
			index = i;
		}

		return index;
	}

	/// <summary>
	/// Reads repeat marks from staff 0. A repeat start is remembered. At a repeat end, the first
	/// visit sets the ending marker to the next measure, jumps back and resets the slur state; the
	/// second visit clears the marker so play continues. When looping and this is the range's last
	/// measure nothing happens, because the do-while restarts the range.
	/// </summary>
	private static void UpdateBasedOnRepeatSections(Score score, Func<bool> isLooping, PlayingIndexesMultipleStaves playingIndexes,
		ref int measureIndex, ref int indexOfRepeatStart, ref int indexOfNextEndingStart, ref bool isInsideSlur)
	{
		if (score.AllStaves[0].Measures[measureIndex].HasRepeatStart) indexOfRepeatStart = measureIndex;

		if (score.AllStaves[0].Measures[measureIndex].HasRepeatEnd)
		{
			if (isLooping() && measureIndex == playingIndexes.EndMeasureIndex)
			{
				// break
			}
			else
			{
				if (indexOfNextEndingStart == -1)
				{
					indexOfNextEndingStart = measureIndex + 1;
					measureIndex = indexOfRepeatStart - 1;
					isInsideSlur = false;
				}
				else
				{
					indexOfNextEndingStart = -1;
				}
			}
		}
	}

	/// <summary>
	/// Resolves -1 fields against the current score: start at measure 0 and time 0, end at the
	/// staff's last measure and its full length. With 8 measures, an end index of -1 becomes 7.
	/// </summary>
	private static void UpdatePlayingIndexesFromMetaIndexes(Score score, int staffIndexInScore,
		PlayingIndexesMultipleStaves metaIndexes, PlayingIndexesMultipleStaves playingIndexes)
	{
		playingIndexes.StartMeasureIndex = metaIndexes.StartMeasureIndex != -1 ? metaIndexes.StartMeasureIndex : 0;
		playingIndexes.StartMeasureTime = metaIndexes.StartMeasureTime != -1 ? metaIndexes.StartMeasureTime : 0;
		playingIndexes.EndMeasureIndex = metaIndexes.EndMeasureIndex != -1
			? metaIndexes.EndMeasureIndex
			: score.AllStaves[staffIndexInScore].Measures.Count - 1;
		playingIndexes.EndMeasureTime = metaIndexes.EndMeasureTime != -1
			? metaIndexes.EndMeasureTime
			: score.AllStaves[staffIndexInScore].Measures[playingIndexes.EndMeasureIndex].TimeSignature.Length();
	}

	/// <summary>
	/// Reverses the resolution: values equal to the defaults become -1, so later fixes follow the
	/// score's current last measure and length rather than fixed numbers. The end-length comparison
	/// reads staff 0.
	/// </summary>
	private static void ConvertToMetaIndexes(Score score, int staffIndexInScore,
		PlayingIndexesMultipleStaves metaIndexes)
	{
		if (metaIndexes.StartMeasureIndex == 0) metaIndexes.StartMeasureIndex = -1;
		if (metaIndexes.StartMeasureTime == 0) metaIndexes.StartMeasureTime = -1;

		int measureCount = score.AllStaves[staffIndexInScore].Measures.Count;
		if (metaIndexes.EndMeasureIndex == measureCount - 1) metaIndexes.EndMeasureIndex = -1;

		int endMeasureIndex = metaIndexes.EndMeasureIndex != -1 ? metaIndexes.EndMeasureIndex : measureCount - 1;
		float endMeasureTime = score.AllStaves[0].Measures[endMeasureIndex].TimeSignature.Length();
		if (metaIndexes.EndMeasureTime == endMeasureTime) metaIndexes.EndMeasureTime = -1;
	}

	/// <summary>
	/// Clamps a requested range to the staff's measures. A start past the last measure resets the
	/// start to the default, and a start time past its measure's length is clamped to that length.
	/// An end past the last measure becomes the default index with the last measure's length as an
	/// explicit time. An end time past its measure's length becomes -1, meaning the full length.
	/// </summary>
	private static void FixPlayingIndexesOutsideBounds(Score score, int staffIndexInScore,
		PlayingIndexesMultipleStaves metaIndexes)
	{
		int measureCount = score.AllStaves[staffIndexInScore].Measures.Count;
		
		if (metaIndexes.StartMeasureIndex > measureCount - 1)
		{
			metaIndexes.StartMeasureIndex = -1;
			metaIndexes.StartMeasureTime = -1;
		}
		else
		{
			int tempStartIndex = metaIndexes.StartMeasureIndex != -1 ? metaIndexes.StartMeasureIndex : 0;
			if (metaIndexes.StartMeasureTime > score.AllStaves[staffIndexInScore].Measures[tempStartIndex].TimeSignature.Length())
			{
				metaIndexes.StartMeasureTime = score.AllStaves[staffIndexInScore].Measures[tempStartIndex].TimeSignature.Length();
			}
		}

		if (metaIndexes.EndMeasureIndex > measureCount - 1)
		{
			metaIndexes.EndMeasureIndex = -1;
			int lastMeasureIndex = score.AllStaves[staffIndexInScore].Measures.Count;
			metaIndexes.EndMeasureTime = score.AllStaves[staffIndexInScore].Measures[lastMeasureIndex - 1].TimeSignature.Length();
		}
		else
		{
			int tempEndIndex = metaIndexes.EndMeasureIndex != -1 ? metaIndexes.EndMeasureIndex : measureCount - 1;
			if (metaIndexes.EndMeasureTime > score.AllStaves[staffIndexInScore].Measures[tempEndIndex].TimeSignature.Length())
			{
				metaIndexes.EndMeasureTime = -1;
			}
		}
	}
}
