/*
 * Holds a UI image and an instrument value for an instrument view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Instrument = PartInstrumentType;

public class LibraryInstrumentView : InstrumentViewBase
{
    [SerializeField]
    public Image Image;
    /// <summary>
    /// Unity does not save this field, so it must be set at runtime.
    /// </summary>
    [NonSerialized]
    public Instrument Instrument;
}
