using System;
using UnityEngine;

/// <summary>
/// Sheet config and runtime values
/// </summary>
[Serializable]
public class SheetConfig {
	[Header("Sheet")]
	public float SheetWidth = 2000f;
	public float SheetPadding = 80f;
	public float SheetBottomExtraPadding = 330f;
	public float SheetInfoTopPadding = 65f;
	public float SheetInfoBetweenTextScorePadding = 25f;
	public float SheetInfoBetweenPadding;
	public bool DoScaleStavesToPageWidth;

	[Header("Staff")]
	public float StaffHeight = 200f;
	public float StaffVerticalMargin = 15f;
	public float MultipleStavesYSpaceBetweenStaves = 50f;
	public float MultipleStavesYSpaceBetweenParts = 70f;
	public float MultipleStavesYSpaceBetweenMeasureLines = 250f;
	public float SingleStaffYSpaceBetweenMeasureLines = 50f;
	public int StaffNumOfMainLines = 5;
	public int StaffNumOfLinesAbove = 1;
	public int StaffNumOfLinesBelow = 1;
	public int StaffLineHeightInPixels = 2;
	public int StaffSpaceHeightInPixels = 20;
	public int StaffSpacePadHeightInPixels = 20;
	public UnityEngine.Color StaffLineColor = new Color(160f / 255f, 160f / 255f, 160f / 255f);
	public UnityEngine.Color StaffSpaceColor = new Color32(75, 75, 75, 0);
	public UnityEngine.Color StaffSpacePadColor = new Color32(75, 75, 75, 0);
	public UnityEngine.Color StaffSecondaryLineColor = new Color32(75, 75, 75, 0);

	[Header("Part Name")]
	public bool DrawPartName = true;
	public float PartNameTextScale = .35f;
	public float PartNameSpacePaddingX = 20f;
	public float PartNameBracketWidth = 40f;
	public float PartNameMaxWidth = 300f;
	public float BracketLineThickness = 5f;

	[Header("Notes")]
	public float NoteScale = 16f;
	public bool DoRepositionRests = true;
	public bool DrawBeams = true;
	public bool DrawTuplets = true;
	public float SpaceBeforeNotes = 40f;
	public float SpaceAfterNotes;
	public float SpaceAfterMeasuresWhenTieIsInTwoStaffLinesTopStaff = 30f;
	public float SpaceAfterMeasuresWhenTieIsInTwoStaffLinesBottomStaff = -30f;
	// Affects the ratio between notes and extra space ocupied, the lower the power, the lower the space increments between different lengthed notes. The closer to 1, the more similar to normal notation.
	public float NoteDistancePowerValue = 0.35f;
	public float NoteDistanceMultiplier = 91.56f; // Affects note distances in general (that are using power) AND rests (manual distance)
	public float NoteDistanceMultiplierForMultipleStaves = 130f;
	public float ReferenceNoteLengthForMultipleStaves = 1 / 8f;
	/// <summary>
	/// With 0.35, the last measure in a line may take up to 135% of its normal width.
	/// </summary>
	public float AllowedWidthPercentOutsideForLastMeasureInLine = .35f; // this means that last measure can have 35% wider layout (its 100% + this value)
	public bool LastEventConsumesSpace = true;
	[Tooltip("Rotation in degrees in the Z axis")]
	public float NoteTiltRotationZ = 20f; // values above 23 will cause a small artifact on the notehead (that small notch thing where it flat)
	/// <summary>
	/// These values are filled in by Setup and stay at their defaults until it runs.
	/// </summary>
	public Quaternion NoteTiltRotation { get; private set; } // set in Setup()
	public int StaffHeightInPixels { get; private set; }
	public float HeightOfNoteSpots { get; private set; }
	public float HeightOfLinesSection { get; private set; }

	[Header("Clef")]
	public float SpaceBeforeClef = 50f;
	public float SpaceAfterClef = 30f;
	public float TrebleClefPercentage = .92f;
	public float BassClefPercentage = .4f;
	public float AltoClefPercentage = .5f;
	public float OctaveChangeScale = 60f;

	[Header("Measure Number")]
	public float MeasureTextScale = .2f;
	public float MeasureTextYOffset = 56f;

	[Header("Tempo")]
	public float TempoTextScale = .35f;
	public float TempoTextYOffset = 90f;

	[Header("Key Signature")]
	public float SpaceAfterKeySignatureItem = 25f;
	public float SpaceBeforeKeySignature = 50f;

	[Header("Time Signature")]
	public float TimeSignatureTextScale = .5f;
	public float TimeSignatureUpperOffset = 25f;
	public float TimeSignatureLowerOffset = -25f;
	public float SpaceAfterTimeSignature = 50.9f;
	public float SpaceBeforeTimeSignature = 30f;

	[Header("Measure Bars")]
	public float ThinVerticalBarXOffset = 10f;
	public float ThinVerticalBarXScale = 5f;
	public float ThickVerticalBarXScale = 10f;

	[Header("Repeat Signs")]
	public float RepeatDotScale = 35f;
	public float RepeatDotXOffset = 14f;
	public float RepeatDotYOffset = 11.5f;
	public bool RepeatSignsConsumeSpace = true;

	[Header("Repeat Endings")]
	public float RepeatEndingTextScale = .45f;
	public float RepeatEndingTextXOffset = 14f;
	public float RepeatEndingTextYOffset = 110f;
	public float RepeatEndingLineYScale = 3f;
	public float RepeatEndingLineYOffset = 150f;
	public float RepeatEndingBracketHeight = 40f;

	[Header("Chords (text)")]
	public float ChordsTextScale = .35f;
	public float ChordsTextYOffset = 92f;

	[Header("Dots")]
	public float DotObjectOffsetX = 1.75f;


	public void Setup() {
		// Staff height in pixels must be worked out first, because every ratio below scales pixels
		// to StaffHeight.
		StaffHeightInPixels = CalculateHeightInPixels();
		float lineToPixelRatio = StaffHeight / StaffHeightInPixels;
		// check how high the spots are (the visible hitbox for a note or line)
		HeightOfNoteSpots = lineToPixelRatio * (StaffLineHeightInPixels + StaffSpaceHeightInPixels) / 2f;
		// Five lines and four spaces: (5*2 + 4*20) * 200/174 ≈ 103.4.
		HeightOfLinesSection = (StaffNumOfMainLines * StaffLineHeightInPixels + (StaffNumOfMainLines - 1) * StaffSpaceHeightInPixels) * lineToPixelRatio;
		NoteTiltRotation = Quaternion.Euler(0f, 0f, NoteTiltRotationZ);
	}

	/// <summary>
	/// Total is pad + lines above + main lines and spaces + lines below + pad. Defaults give 20 +
	/// 22 + 90 + 22 + 20 = 174. A zero result would make the ratio in Setup divide by zero.
	/// </summary>
	private int CalculateHeightInPixels() {
		return StaffSpacePadHeightInPixels
			+ StaffNumOfLinesAbove * (StaffLineHeightInPixels + StaffSpaceHeightInPixels)
			+ StaffNumOfMainLines * StaffLineHeightInPixels + (StaffNumOfMainLines - 1) * StaffSpaceHeightInPixels
			+ StaffNumOfLinesBelow * (StaffLineHeightInPixels + StaffSpaceHeightInPixels)
			+ StaffSpacePadHeightInPixels;
	}
}
