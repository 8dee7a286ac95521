/*
 * Editor-set outline and tie sprites, two highlight colours and a sprite renderer, with no
 * behaviour.
 */
using UnityEngine;

public class SoftHighlightObject : MonoBehaviour {
	[SerializeField]
	public Sprite RoundOutline, StraightOutline, Tie;
	[SerializeField]
	public Color measureSoftHighlightColor, noteSoftHighlightColor;
	[SerializeField]
	public SpriteRenderer SpriteRenderer;
}
