/*
 * Instrument row in a score panel that binds its mute and visibility toggles to a Part.
 * SetupToggles clears old listeners, copies the part's flags into the toggles, then adds listeners
 * that write each toggle change back to the part and raise the matching event. Staves holds the
 * child staff rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Instrument = PartInstrumentType;

public class VisibleToggleChangeValueEvent {}
public class UnmutedToggleChangeValueEvent {}

public class ScoreInstrumentView:InstrumentViewBase
{
	[SerializeField] public Transform StavesParent;
    
    [SerializeField] private AwesomeToggle soundToggle;
    public event Action OnVisibleToggleValueChanged;
    [SerializeField] private AwesomeToggle visibleToggle;
    public event Action OnUnmutedToggleValueChanged;
    
    [NonSerialized] public readonly List<ScoreInstrumentStaffView> Staves=new();
    
    [NonSerialized] public Instrument Instrument;

    public bool IsUnmuted {
get=> soundToggle.isOn;
set=>soundToggle.isOn=value;
    }
    public bool IsVisible {
get=>visibleToggle.isOn;
set=>visibleToggle.isOn=value;
    }
    
    public void SetupToggles(Part part)
    {
        // Clearing first keeps a repeated call from leaving earlier parts' listeners attached.
        soundToggle.onValueChanged.RemoveAllListeners();
        visibleToggle.onValueChanged.RemoveAllListeners();
        
        // These are set before the listeners are added, so this initial sync does not write back
        // to the part or raise events.
        soundToggle.isOn=part.IsUnmuted;
        visibleToggle.isOn=part.IsVisible;
        
        soundToggle.onValueChanged.AddListener(isOn =>
        {
            part.IsUnmuted=isOn;
            
            OnUnmutedToggleValueChanged?.Invoke();
        });
        visibleToggle.onValueChanged.AddListener(isOn =>
        {
            part.IsVisible=isOn;
            
            OnVisibleToggleValueChanged?.Invoke();
        });
    }
}
