/*
 * Stores lists of index ranges by 1-based beam level; the setter pads skipped levels with null,
 * which Contains treats as absent.
 */
using System.Collections.Generic;

public class BeamGroup : List<List<IndexRange>>
{
	public List<IndexRange> this[int beamLevel]
	{
		get { return base[beamLevel - 1]; }
		set
		{
			for (var i = this.Count; i < beamLevel; i++)
				this.Add (null);
			base[beamLevel - 1] = value;
		}
	}

	public bool Contains(int beamLevel)
	{
		return beamLevel <= this.Count && (base[beamLevel - 1] != null);
	}
}
