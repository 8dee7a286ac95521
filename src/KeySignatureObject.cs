/*
 * Places a key signature's accidental sprites left to right, then fits a 2D box collider around
 * them so the sign can be clicked and given a soft highlight. DestroyAccidentals hands the
 * accidentals back to their pools. Position needs Accidentals to be filled first, and
 * SetUpSoftHighlight reads the collider size and offset that Position set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KeySignatureObject : ClickableSheetElement
{
	[NonSerialized]
	public List<KeySignatureDecorator> Accidentals = new List<KeySignatureDecorator>();
	[NonSerialized]
	public new Transform transform;
	[SerializeField]
	private BoxCollider2D boxCollider;

	public BoxCollider2D Collider => boxCollider;

	private void Awake()
	{
		transform = base.transform;
	}

	public void Position(List<float> positions, KeySignature keySignature, DynamicValuesConfig config, SheetConfig sheetConfig)
	{
		// For flats (negative Fifths), every accidental is raised by 0.85 note scales; sharps and
		// zero get no shift.
		float fifths = keySignature.Fifths < 0 ? 0.85f * sheetConfig.NoteScale : 0.0f; //space optimization for too narrow flats
		for (int i = 0; i < Accidentals.Count; i++)
		{
			var endPos = config.Position;
			endPos.y += positions[i] + fifths;
			Accidentals[i].transform.localPosition = endPos;
			// This moves the caller's config.Position.x on for each item, so it ends up just past
			// the last accidental.
			config.Position.x += sheetConfig.SpaceAfterKeySignatureItem;
		}

		// Only sharps get no margin; flats and zero fifths add 20 to both collider dimensions.
		var offset = keySignature.Fifths > 0 ? 0 : 20;
		SetupCollider(offset);
	}

	private void SetupCollider(float margin)
	{
		// An empty key signature gets a disabled collider, so it cannot be hit.
		if (Accidentals.Count == 0)
		{
			boxCollider.enabled = false;
			return;
		}

		var minX = float.MaxValue;
		var maxX = float.MinValue;
		var minY = float.MaxValue;
		var maxY = float.MinValue;
		
		for (int i = 0; i < Accidentals.Count; i++)
		{
			var localPos = (Vector2)Accidentals[i].transform.localPosition;
			if (localPos.x < minX)
				minX = localPos.x;
			if (localPos.x > maxX)
				maxX = localPos.x;
			if (localPos.y < minY)
				minY = localPos.y;
			if (localPos.y > maxY)
				maxY = localPos.y;
		}

		// The first accidental's scale pads the bounds for all of them, e.g. items at x 0 and 10
		// with scale 2 give width 12, centred at 5.
		var scale = (Vector2)Accidentals[0].transform.localScale;
		
		var halfX = scale.x / 2.0f;
		var halfY = scale.y / 2.0f;

		minX -= halfX;
		maxX += halfX;
		minY -= halfY;
		maxY += halfY;

		var size = new Vector2(maxX - minX, maxY - minY);
		var center = new Vector2(minX + size.x/2.0f, minY + size.y/2.0f);

		if (margin != 0.0f)
		{
			size.x += margin;
			size.y += margin;
		}
		
		boxCollider.size = size;
		boxCollider.offset = center;
	}

	public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
	{
		var noteLocalScale = transform.localScale;
		// With a scale of 2, the highlight's scale becomes 0.5, and dividing by 0.5 turns a
		// collider width of 12 into a sprite width of 24.
		noteLocalScale.x = 1.0f / noteLocalScale.x;
		noteLocalScale.y = 1.0f / noteLocalScale.y;
		highlight.transform.localScale = noteLocalScale;
		var size = boxCollider.size;
		size.x /= noteLocalScale.x;
		size.y /= noteLocalScale.y;
		highlight.SpriteRenderer.size = size;
		highlight.transform.localPosition = boxCollider.offset;
	}

	public override SheetActionsUtils.PointerHitType GetPointerHitType()
	{
		return SheetActionsUtils.PointerHitType.KeySignature;
	}
	
	public void DestroyAccidentals()
	{
		foreach (var accidental in Accidentals)
		{
			switch (accidental.Type)
			{
				case DecoratorType.Flat:
					// An unknown type throws before Clear, which leaves the list partly returned
					// but not emptied.
					ScorePools.KeySignatureFlats.AddWithoutDeactivating(accidental);
					break;
				case DecoratorType.Natural:
					ScorePools.KeySignatureNaturals.AddWithoutDeactivating(accidental);
					break;
				case DecoratorType.Sharp:
					ScorePools.KeySignatureSharps.AddWithoutDeactivating(accidental);
					break;
				default:
					throw new Exception("Unknown accidental value "+accidental.Type);
			}
		}
		Accidentals.Clear();

	}
}
