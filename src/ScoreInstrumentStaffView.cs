/*
 * Staff row that remembers its owning instrument view so it can report its position there.
 */
using UnityEngine;

public class ScoreInstrumentStaffView:InstrumentViewBase
{
	[SerializeField] public UnityEngine.UI.Image Image;
	
	[System.NonSerialized] public ScoreInstrumentView parentObject;
	
	public void Setup(ScoreInstrumentView parent)
	{
		parentObject=parent;
	}
	
	/// <summary>
	/// Needs Setup first; gives -1 when this row is not in the parent's list.
	/// </summary>
	public int GetIndexInParent()=>parentObject.Staves.IndexOf(this);
}
