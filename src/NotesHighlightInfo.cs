/*
 * Plain data: a highlight's size and x position, its first measure index, and how many measures it
 * spans.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

internal struct NotesHighlightInfo
{
    public float HighlightsSize;
    public float HighlightXPosition;
    public int HighlightStartMeasureIndex;
    public int NMeasuresIncluded;
}
