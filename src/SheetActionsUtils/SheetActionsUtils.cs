/*
 * Defines what the sheet's pointer handling shares: what the pointer is over, which interaction
 * state is active, and two mutable records for hover and hit details. Both records have Clear so
 * they can be reset and reused, and PointerHitData has Copy to overwrite one instance with
 * another's fields. Utils.StateAllowsHover decides from the state whether hovering is allowed, and
 * in Insert state it also returns a filter that limits which hit types react.
 */
namespace SheetActionsUtils {
  using System;
  using UnityEngine;

  /// <summary>
  /// The order matters: InteractableInInsertMode accepts the range ScoreInformation through Tuplet,
  /// so inserting or moving a member inside or next to that range changes which hits count in
  /// Insert mode.
  /// </summary>
  public enum PointerHitType { SheetNothing, SheetMeasure, SheetNote, SheetBeam, SheetDecorator, SheetRepeatSign, SheetRepeatEnding, MenuFigure, ScoreInformation, SheetClef, KeySignature, TimeSignature, Bpm, Tuplet, PlayStartEndMarker, PartObject }

  public enum State { None, Select, SelectMore, SelectRange, SelectMoreRange, Delete, Insert, PressingMenuNote, DraggingMenuNote, DraggingMenuDecorator, DraggingConnection, DraggingSheetNote, DraggingRepeatSign, DraggingRepeatEnding, DraggingPlayMarker, PressingRightMouse, ContextMenuOpen, SelectionSinglePathPitchAdjust, SelectionDoublePath }

  public class MeasureHoverData {
    public Vector3 WorldPosition;
    public int NoteIndexInMeasure;
    /// <summary>
    /// -1 means no index within a chord; Clear restores this value rather than 0.
    /// </summary>
    public int IndexInChord = -1;
    public Pitch Pitch;
    public float TimeToInsertNote; //in ms
    public bool IsOverSnappingSpace;

    public void Clear() {
      WorldPosition = Vector3.zero;
      NoteIndexInMeasure = 0;
      IndexInChord = -1;
      Pitch = null;
      TimeToInsertNote = 0;
      IsOverSnappingSpace = false;
    }
  }

  public class PointerHitData {
    public bool IsValid;
    public Vector3 WorldPosition;
    public PointerHitType PointerHitType;
    public bool IsOverUI;
    public DraggableMenuFigure DraggableMenuFigure;
    public ClickableSheetElement ClickableSheetElement;
    public MeasureObject MeasureObj;
    public NoteObject NoteObj;
    public PartObject PartObj;

    /// <summary>
    /// Resets every field except WorldPosition and IsOverUI, which keep their previous values.
    /// </summary>
    public void Clear() {
      IsValid = false;
      PointerHitType = PointerHitType.SheetNothing;
      DraggableMenuFigure = null;
      ClickableSheetElement = null;
      MeasureObj = null;
      NoteObj = null;
      PartObj = null;
    }

    public void Copy(PointerHitData hitData) {
      IsValid = hitData.IsValid;
      WorldPosition = hitData.WorldPosition;
      PointerHitType = hitData.PointerHitType;
      IsOverUI = hitData.IsOverUI;
      DraggableMenuFigure = hitData.DraggableMenuFigure;
      ClickableSheetElement = hitData.ClickableSheetElement;
      MeasureObj = hitData.MeasureObj;
      NoteObj = hitData.NoteObj;
      PartObj = hitData.PartObj;
    }
  }

  public static class Utils {
    /// <summary>
    /// Drag states and ContextMenuOpen give false with no filter. Insert gives true with
    /// InteractableInInsertMode as the filter. Every other state, including None and the select
    /// states, gives true with a null filter.
    /// </summary>
    public static bool StateAllowsHover(State state, out Func<PointerHitType, bool> conditionalHover) {
      switch (state) {
        case State.Insert:
          conditionalHover = InteractableInInsertMode;
          return true;
        case State.DraggingMenuNote:
        case State.DraggingMenuDecorator:
        case State.DraggingConnection:
        case State.DraggingSheetNote:
        case State.DraggingRepeatSign:
        case State.DraggingRepeatEnding:
        case State.DraggingPlayMarker:
        case State.ContextMenuOpen:
          conditionalHover = null;
          return false;
      }

      conditionalHover = null;
      return true;
    }

    public static bool InteractableInInsertMode(PointerHitType type) {
      // Relies on enum order: SheetNothing plus the six members ScoreInformation, SheetClef,
      // KeySignature, TimeSignature, Bpm and Tuplet pass, while SheetNote, SheetMeasure or
      // PlayStartEndMarker fail.
      return type == PointerHitType.SheetNothing || (type >= PointerHitType.ScoreInformation && type <= PointerHitType.Tuplet);
    }
  }
}
