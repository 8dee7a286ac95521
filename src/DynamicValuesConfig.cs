/*
 * Serializable settings holding a parent transform, position, skin type, tilt flag and skinner.
 */
using System;
using UnityEngine;

[Serializable]
public class DynamicValuesConfig {
    public Transform Parent;
    public Vector3 Position;

    public SheetSkinType SkinType = SheetSkinType.Medium;
    public bool DoTiltNotes = true;

    public SheetSkinner Skinner = new SheetSkinner();
}
