/*
 * Export formats, numbered implicitly from PDF at zero up to AudioMetronome at seven.
 */
using UnityEngine;

public enum ExportType
{
	PDF,
	PDFWithFaces,
	MusicXML,
	CompressedMusicXML,
	Midi,
	Text,
	AudioPlayback,
	AudioMetronome
}
