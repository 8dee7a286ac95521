/*
 * Event payload holding the playing cursor, its measure and a keyboard flag.
 */
using UnityEngine;

public class SheetPlayingPositionChangedEvent {
    public Transform PlayingCursor;
    public MeasureObject MeasureObject;
    public bool IsKeyboard;
}
