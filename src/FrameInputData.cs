/*
 * Holds one frame's snapshot of time values and input states, and converts it into a copy, a
 * readable dump, or a binary stream and back. The time fields mirror UnityEngine.Time one for one
 * and are filled by FillWithTime. The input collections map axis names, button names, KeyCodes and
 * mouse button indices to a float or a PressedState. anyKey and anyKeyDown are derived from Keys
 * on first read and then cached, so ResetCache must be called after Keys changes. Write and Read
 * share one fixed field order, and each collection goes out as a count followed by its entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FrameInputData
{
    /// <summary>
    /// Time fields are plain copies with nothing keeping them consistent with each other, so
    /// FillWithTime, Clone, Write and Read each list every one of them by hand and must all change
    /// together when one is added.
    /// </summary>
    public float realtimeSinceStartup;
    public int renderedFrameCount;
    public int frameCount;
    public float timeScale;
    public float maximumParticleDeltaTime;
    public float smoothDeltaTime;
    public float maximumDeltaTime;
    public int captureFramerate;
    public float fixedDeltaTime;
    public float unscaledDeltaTime;
    public float fixedUnscaledTime;
    public float unscaledTime;
    public float fixedTime;
    public float deltaTime;
    public float timeSinceLevelLoad;
    public float time;
    public float fixedUnscaledDeltaTime;
    public bool inFixedTimeStep;

    /// <summary>
    /// Null means not yet computed; the anyKey getter stores its first result here and only
    /// ResetCache clears it again.
    /// </summary>
    private bool? _anyKey;
    public bool anyKey
    {
        get
        {
            if (_anyKey.HasValue)
            {
                return _anyKey.Value;
            }
            if (Keys != null)
            {
                foreach (KeyValuePair<KeyCode, PressedState> data in Keys)
                {
                    // Down and Pressed both count as held, while Up and None are skipped, so a
                    // frame whose only entries are released keys reports false.
                    if (data.Value != PressedState.Down && data.Value != PressedState.Pressed)
                    {
                        continue;
                    }
                    _anyKey = true;
                    return true;
                }
            }
            // Also reached when Keys is null, so a frame without a key dictionary caches false.
            _anyKey = false;
            return false;
        }
    }

    /// <summary>
    /// Same caching rule as _anyKey: null until first read, cleared only by ResetCache.
    /// </summary>
    private bool? _anyKeyDown;
    public bool anyKeyDown
    {
        get
        {
            if (_anyKeyDown.HasValue)
            {
                return _anyKeyDown.Value;
            }
            // True if at least one key is Down, whatever other keys are held.
            if (Keys != null)
            {
                foreach (KeyValuePair<KeyCode, PressedState> data in Keys)
                {
                    if (data.Value == PressedState.Down)
                    {
                        _anyKeyDown = true;
                    }
                }
            }

            // ??= keeps a true set by the loop and turns a still-null cache into false; Keys {A:
            // Pressed} gives false, while {A: Pressed, B: Down} gives true.
            _anyKeyDown ??= false;
            return _anyKeyDown.Value;
        }
    }
    
    // Axis
    public Dictionary<string, float> Axis;
    /// <summary>
    /// Same name-to-value layout as Axis; UnityServiceReproducer answers 0 for a name that has no
    /// entry here.
    /// </summary>
    public Dictionary<string, float> AxisRaw;

    // Input
    public Vector2 mouseScrollDelta;
    /// <summary>
    /// All three components are stored and serialized, including z.
    /// </summary>
    public Vector3 mousePosition;

    // Buttons
    public Dictionary<string, PressedState> Buttons;
    /// <summary>
    /// The recorder stores only keys whose state is not None, so an idle frame has an empty
    /// dictionary; anyKey and anyKeyDown scan this dictionary.
    /// </summary>
    public Dictionary<UnityEngine.KeyCode, PressedState> Keys;
    /// <summary>
    /// Keyed by mouse button index; the recorder fills indices 0 to 2.
    /// </summary>
    public Dictionary<int, PressedState> MouseButtons;

    // Touch
    public Touch[] Touches;
    
    /// <summary>
    /// Gives empty dictionaries rather than null, with Touches left null and every time value zero;
    /// a frame from Read instead leaves a collection null when its count was zero.
    /// </summary>
    public static FrameInputData GetInitializedFrame()
    {
        return new FrameInputData
        {
            Axis = new Dictionary<string, float>(),
            AxisRaw = new Dictionary<string, float>(),
            Buttons = new Dictionary<string, PressedState>(),
            Keys = new Dictionary<UnityEngine.KeyCode, PressedState>(),
            MouseButtons = new Dictionary<int, PressedState>()
        };
    }
    
    /// <summary>
    /// Fills the given frame with time information.
    /// </summary>
    public static void FillWithTime(FrameInputData frame)
    {
        // Reads the static Time values at the moment of the call, so it must run during the frame
        // being captured; input fields and the cached flags are left untouched.
        frame.realtimeSinceStartup = Time.realtimeSinceStartup;
        frame.renderedFrameCount = Time.renderedFrameCount;
        frame.frameCount = Time.frameCount;
        frame.timeScale = Time.timeScale;
        frame.maximumParticleDeltaTime = Time.maximumParticleDeltaTime;
        frame.smoothDeltaTime = Time.smoothDeltaTime;
        frame.maximumDeltaTime = Time.maximumDeltaTime;
        frame.captureFramerate = Time.captureFramerate;
        frame.fixedDeltaTime = Time.fixedDeltaTime;
        frame.unscaledDeltaTime = Time.unscaledDeltaTime;
        frame.fixedUnscaledTime = Time.fixedUnscaledTime;
        frame.unscaledTime = Time.unscaledTime;
        frame.fixedTime = Time.fixedTime;
        frame.deltaTime = Time.deltaTime;
        frame.timeSinceLevelLoad = Time.timeSinceLevelLoad;
        frame.time = Time.time;
        frame.fixedUnscaledDeltaTime = Time.fixedUnscaledDeltaTime;
        frame.inFixedTimeStep = Time.inFixedTimeStep;
    }
    
    /// <summary>
    /// Deep copies the given frame.
    /// </summary>
    public static FrameInputData Clone(FrameInputData other)
    {
        // Each dictionary is rebuilt with its copy constructor, so adding or removing entries on
        // the clone leaves the source unchanged; the anyKey and anyKeyDown caches are not copied
        // and are recomputed on first read.
        var frame = new FrameInputData
        {
            realtimeSinceStartup = other.realtimeSinceStartup,
            renderedFrameCount = other.renderedFrameCount,
            frameCount = other.frameCount,
            timeScale = other.timeScale,
            maximumParticleDeltaTime = other.maximumParticleDeltaTime,
            smoothDeltaTime = other.smoothDeltaTime,
            maximumDeltaTime = other.maximumDeltaTime,
            captureFramerate = other.captureFramerate,
            fixedDeltaTime = other.fixedDeltaTime,
            unscaledDeltaTime = other.unscaledDeltaTime,
            fixedUnscaledTime = other.fixedUnscaledTime,
            unscaledTime = other.unscaledTime,
            fixedTime = other.fixedTime,
            deltaTime = other.deltaTime,
            timeSinceLevelLoad = other.timeSinceLevelLoad,
            time = other.time,
            fixedUnscaledDeltaTime = other.fixedUnscaledDeltaTime,
            inFixedTimeStep = other.inFixedTimeStep,
            mouseScrollDelta = other.mouseScrollDelta,
            mousePosition = other.mousePosition,
            Axis = other.Axis != null ? new Dictionary<string, float>(other.Axis) : null,
            AxisRaw = other.AxisRaw != null ? new Dictionary<string, float>(other.AxisRaw) : null,
            Buttons = other.Buttons != null ? new Dictionary<string, PressedState>(other.Buttons) : null,
            Keys = other.Keys != null ? new Dictionary<UnityEngine.KeyCode, PressedState>(other.Keys) : null,
            MouseButtons = other.MouseButtons != null ? new Dictionary<int, PressedState>(other.MouseButtons) : null
        };
        
        // Touch is a struct, so Array.Copy copies each touch by value and the new array shares
        // nothing with the source; a null Touches stays null on the clone.
        if (other.Touches != null)
        {
            frame.Touches = new Touch[other.Touches.Length];
            Array.Copy(other.Touches, frame.Touches, other.Touches.Length);
        }
        
        return frame;
    }

    /// <summary>
    /// Makes the next read of anyKey or anyKeyDown rescan Keys; call it after editing Keys on a
    /// frame whose flags may already have been read.
    /// </summary>
    public void ResetCache()
    {
        _anyKey = null;
        _anyKeyDown = null;
    }
    
    /// <summary>
    /// Returns the content of the frame as text.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("InputFrameData:");
        builder.AppendLine($"deltaTime: {deltaTime}, time: {time}, frameCount: {frameCount}");
        // Reading anyKey and anyKeyDown here fills their caches as a side effect, and the second
        // read of each comes from the cache.
        if(anyKey)
        {
            builder.AppendLine($"anyKey: {anyKey}");
        }
        if(anyKeyDown)
        {
            builder.AppendLine($"anyKeyDown: {anyKeyDown}");
        }
        // Scroll is printed only when it is non-zero, while mousePosition is always printed.
        if(mouseScrollDelta.x != 0 || mouseScrollDelta.y != 0)
        {
            builder.AppendLine($"mouseScrollDelta: {mouseScrollDelta}");
        }
        builder.AppendLine($"mousePosition: {mousePosition}");
        
        // Display axis
        if (Axis != null && Axis.Count > 0)
        {
            // Each dictionary section prints a header with its count, then one indented [key,
            // value] line per entry in enumeration order; a null or empty collection prints
            // nothing.
            builder.AppendLine($"Axis: {Axis.Count}");
            foreach (var item in Axis)
            {
                builder.AppendLine($"    [{item.Key}, {item.Value}]");
            }
        }
        
        // Display axis raw
        if (AxisRaw != null && AxisRaw.Count > 0)
        {
            builder.AppendLine($"AxisRaw: {AxisRaw.Count}");
            foreach (var item in AxisRaw)
            {
                builder.AppendLine($"    [{item.Key}, {item.Value}]");
            }
        }
        
        // Display buttons
        if (Buttons != null && Buttons.Count > 0)
        {
            builder.AppendLine($"Buttons: {Buttons.Count}");
            foreach (var item in Buttons)
            {
                builder.AppendLine($"    [{item.Key}, {item.Value}]");
            }
        }
        
        // Display keys
        if (Keys != null && Keys.Count > 0)
        {
            builder.AppendLine($"Keys: {Keys.Count}");
            foreach (var item in Keys)
            {
                builder.AppendLine($"    [{item.Key}, {item.Value}]");
            }
        }
        
        // Display mouse buttons
        if (MouseButtons != null && MouseButtons.Count > 0)
        {
            builder.AppendLine($"MouseButtons: {MouseButtons.Count}");
            foreach (var item in MouseButtons)
            {
                builder.AppendLine($"    [{item.Key}, {item.Value}]");
            }
        }
        
        // Display touches
        if (Touches != null && Touches.Length > 0)
        {
            // Each touch is introduced by a >>> line, followed by three indented lines holding its
            // fields.
            builder.AppendLine($"Touches: {Touches.Length}");
            foreach (Touch touch in Touches)
            {
                builder.AppendLine(">>>");
                builder.AppendLine($"    fingerId: {touch.fingerId}");
                builder.AppendLine($"    position: {touch.position}, rawPosition: {touch.rawPosition}, deltaPosition: {touch.deltaPosition}");
                builder.AppendLine($"    deltaTime: {touch.deltaTime}, tapCount: {touch.tapCount}, phase: {touch.phase}");
            }
        }
        
        return builder.ToString();
    }

    public string ToStringOneLine()
    {
        StringBuilder builder = new StringBuilder();
        // The cast to Vector2 drops z. A frame 12 with only A held gives f:12, then p: and the x,
        // y pair, then k:[A,p].
        builder.Append($"f:{frameCount}, p:{(Vector2)mousePosition}");
        
        // Display keys if any
        if (Keys != null && Keys.Count > 0)
        {
            builder.Append(", k:");
            foreach (var item in Keys)
            {
                var shortName = "";
                // A None state leaves the short name empty, so such an entry prints as [A,].
                switch (item.Value)
                {
                    case PressedState.Down:
                        shortName = "d";
                        break;
                    case PressedState.Pressed:
                        shortName = "p";
                        break;
                    case PressedState.Up:
                        shortName = "u";
                        break;
                }
                
                builder.Append($"[{item.Key},{shortName}]");
            }
        }

        return builder.ToString();
    }
    
    /// <summary>
    /// With BinaryWriter, each int or float takes 4 bytes and a bool takes 1. The 17 four-byte time
    /// values plus inFixedTimeStep make 69 bytes, the five mouse floats bring it to 89, and six
    /// count ints follow, so a frame with no entries takes 113 bytes.
    /// </summary>
    public void Write(System.IO.BinaryWriter writer)
    {
        // Write all fields
        writer.Write(realtimeSinceStartup);
        writer.Write(renderedFrameCount);
        writer.Write(frameCount);
        writer.Write(timeScale);
        writer.Write(maximumParticleDeltaTime);
        writer.Write(smoothDeltaTime);
        writer.Write(maximumDeltaTime);
        writer.Write(captureFramerate);
        writer.Write(fixedDeltaTime);
        writer.Write(unscaledDeltaTime);
        writer.Write(fixedUnscaledTime);
        writer.Write(unscaledTime);
        writer.Write(fixedTime);
        writer.Write(deltaTime);
        writer.Write(timeSinceLevelLoad);
        writer.Write(time);
        writer.Write(fixedUnscaledDeltaTime);
        writer.Write(inFixedTimeStep);
        
        // Write input fields
        writer.Write(mouseScrollDelta.x);
        writer.Write(mouseScrollDelta.y);
        writer.Write(mousePosition.x);
        writer.Write(mousePosition.y);
        writer.Write(mousePosition.z);
        
        // Write Axis
        if (Axis != null && Axis.Count > 0)
        {
            // Null and empty both write a count of 0, so after Read this collection comes back
            // null, not empty. Each entry is the name as a length-prefixed string followed by a
            // 4-byte float.
            writer.Write(Axis.Count);
            foreach (var kvp in Axis)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
        
        // Write AxisRaw
        if (AxisRaw != null && AxisRaw.Count > 0)
        {
            writer.Write(AxisRaw.Count);
            foreach (var kvp in AxisRaw)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
        
        // Write Buttons
        if (Buttons != null && Buttons.Count > 0)
        {
            writer.Write(Buttons.Count);
            foreach (var kvp in Buttons)
            {
                writer.Write(kvp.Key);
                // PressedState is written as its int value and cast back by Read, so reordering
                // the enum members changes what stored data means.
                writer.Write((int)kvp.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
        
        // Write Keys (Dictionary<KeyCode, PressedState>)
        if (Keys != null && Keys.Count > 0)
        {
            // Each key entry is 8 bytes: the KeyCode value, then the state, both as int.
            writer.Write(Keys.Count);
            foreach (var kvp in Keys)
            {
                // Cast enum to int for writing
                writer.Write((int)kvp.Key);
                writer.Write((int)kvp.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
        
        // Write MouseButtons
        if (MouseButtons != null && MouseButtons.Count > 0)
        {
            writer.Write(MouseButtons.Count);
            foreach (var kvp in MouseButtons)
            {
                writer.Write(kvp.Key);
                writer.Write((int)kvp.Value);
            }
        }
        else
        {
            writer.Write(0);
        }
        
        // Write Touches
        if (Touches != null && Touches.Length > 0)
        {
            // Each touch takes 40 bytes: fingerId, then position, rawPosition and deltaPosition as
            // six floats, then deltaTime, tapCount and phase as an int. Other Touch fields are not
            // written, and Read leaves them at their defaults.
            writer.Write(Touches.Length);
            foreach (var touch in Touches)
            {
                writer.Write(touch.fingerId);
                writer.Write(touch.position.x);
                writer.Write(touch.position.y);
                writer.Write(touch.rawPosition.x);
                writer.Write(touch.rawPosition.y);
                writer.Write(touch.deltaPosition.x);
                writer.Write(touch.deltaPosition.y);
                writer.Write(touch.deltaTime);
                writer.Write(touch.tapCount);
                writer.Write((int)touch.phase);
            }
        }
        else
        {
            writer.Write(0);
        }
    }
    
    /// <summary>
    /// Must consume exactly the sequence Write produced, in the same order. The reader ends
    /// positioned right after this frame, so frames written back to back are read by calling Read
    /// repeatedly. The anyKey caches start empty.
    /// </summary>
    public static FrameInputData Read(System.IO.BinaryReader reader)
    {
        FrameInputData frame = new FrameInputData();
        
        // Read all fields in same order as Write
        frame.realtimeSinceStartup = reader.ReadSingle();
        frame.renderedFrameCount = reader.ReadInt32();
        frame.frameCount = reader.ReadInt32();
        frame.timeScale = reader.ReadSingle();
        frame.maximumParticleDeltaTime = reader.ReadSingle();
        frame.smoothDeltaTime = reader.ReadSingle();
        frame.maximumDeltaTime = reader.ReadSingle();
        frame.captureFramerate = reader.ReadInt32();
        frame.fixedDeltaTime = reader.ReadSingle();
        frame.unscaledDeltaTime = reader.ReadSingle();
        frame.fixedUnscaledTime = reader.ReadSingle();
        frame.unscaledTime = reader.ReadSingle();
        frame.fixedTime = reader.ReadSingle();
        frame.deltaTime = reader.ReadSingle();
        frame.timeSinceLevelLoad = reader.ReadSingle();
        frame.time = reader.ReadSingle();
        frame.fixedUnscaledDeltaTime = reader.ReadSingle();
        frame.inFixedTimeStep = reader.ReadBoolean();
        
        // Read input fields
        frame.mouseScrollDelta = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        frame.mousePosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        
        // Read Axis
        var count = reader.ReadInt32();
        // A count of 0 leaves the dictionary null, which the reproducer's lookups treat the same
        // as having no entries.
        if (count > 0)
        {
            frame.Axis = new Dictionary<string, float>();
            for (int i = 0; i < count; i++)
            {
                // The index expression is evaluated before the right side, so the name is read
                // before its value. Indexer assignment rather than Add means a repeated name keeps
                // the last value instead of throwing.
                frame.Axis[reader.ReadString()] = reader.ReadSingle();
            }
        }
        
        // Read AxisRaw
        count = reader.ReadInt32();
        if (count > 0)
        {
            frame.AxisRaw = new Dictionary<string, float>();
            for (int i = 0; i < count; i++)
            {
                frame.AxisRaw[reader.ReadString()] = reader.ReadSingle();
            }
        }
        
        // Read Buttons
        count = reader.ReadInt32();
        if (count > 0)
        {
            frame.Buttons = new Dictionary<string, PressedState>();
            for (int i = 0; i < count; i++)
            {
                frame.Buttons[reader.ReadString()] = (PressedState)reader.ReadInt32();
            }
        }
        
        // Read Keys (Dictionary<KeyCode, PressedState>)
        count = reader.ReadInt32();
        if (count > 0)
        {
            frame.Keys = new Dictionary<UnityEngine.KeyCode, PressedState>();
            for (int i = 0; i < count; i++)
            {
                // Cast int back to KeyCode (enum)
                frame.Keys[(UnityEngine.KeyCode)reader.ReadInt32()] = (PressedState)reader.ReadInt32();
            }
        }
        
        // Read MouseButtons
        count = reader.ReadInt32();
        if (count > 0)
        {
            frame.MouseButtons = new Dictionary<int, PressedState>();
            for (int i = 0; i < count; i++)
            {
                frame.MouseButtons[reader.ReadInt32()] = (PressedState)reader.ReadInt32();
            }
        }
        
        // Read Touches
        count = reader.ReadInt32();
        if (count > 0)
        {
            frame.Touches = new Touch[count];
            for (int i = 0; i < count; i++)
            {
                // Touch is a struct, so this is a copy; the assignment back into the array after
                // filling it is what stores the data, and without it the array would hold default
                // touches.
                Touch touch = frame.Touches[i];
                touch.fingerId = reader.ReadInt32();
                touch.position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                touch.rawPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                touch.deltaPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                touch.deltaTime = reader.ReadSingle();
                touch.tapCount = reader.ReadInt32();
                touch.phase = (TouchPhase)reader.ReadInt32();
                frame.Touches[i] = touch;
            }
        }
        
        return frame;
    }
}
