/*
 * Import sources, with MusicXML as zero and Midi as one.
 */
using UnityEngine;

public enum ImportType
{
	MusicXML,
	Midi
}
