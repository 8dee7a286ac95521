/*
 * Plain data holder that pairs a cursor Transform with a selection Rect and a keyboard flag.
 */
using UnityEngine;

public class CursorPositionChangedEvent
{
    public Transform Cursor;
    public Rect SelectionRect;
    public bool IsKeyboard;
}
