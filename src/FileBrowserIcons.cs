/*
 * Chooses the sprite shown for a file from its extension, falling back to a generic file sprite; a
 * separate directory sprite is held alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class FileBrowserIcons
{
    public Sprite DirectorySprite;
    public Sprite GenericFileSprite;
    public List<SpriteExtensionsPair> ExtensionSprites = new List<SpriteExtensionsPair>();

    public Sprite GetSpriteForExtension(string extension)
    {
        // The first pair listing the extension wins, and the match uses the list's default string
        // equality, which is exact and case-sensitive.
        foreach (SpriteExtensionsPair pair in ExtensionSprites)
            if (pair.Extensions.Contains(extension))
                return pair.Sprite;

        return GenericFileSprite;
    }
}
