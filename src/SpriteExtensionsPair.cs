/*
 * Pairs one sprite with the file extensions it represents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpriteExtensionsPair
{
    public Sprite Sprite;
    public List<string> Extensions = new List<string>();
}
