/*
 * Holds inspector-editable key combinations and turns each one into a KeySet, one set per combo in
 * list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KeyComboMapping : MonoBehaviour
{
    public List<KeyCombo> KeyCombos;

    public List<KeySet> GetKeySets()
    {
        List<KeySet> sets = new List<KeySet>();

        foreach (KeyCombo combo in KeyCombos)
            sets.Add( new KeySet( combo.Keys ) );

        return sets;
    }
}

[Serializable]
public class KeyCombo
{
    public List<KeyCode> Keys;
}
