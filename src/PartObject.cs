/*
 * Draws a part's name label beside its staves, adds a bracket when the part has more than one
 * staff, and makes the label clickable. Setup binds the part, reparents the object, picks the
 * label text and takes a bracket from the pool. PositionPartObject then places and sizes the
 * label, the collider and the bracket. SetUpSoftHighlight reads the collider, so it needs
 * PositionPartObject to have run first, and DestroyPart returns the bracket and this object to
 * their pools.
 */
using System;
using TMPro;
using UnityEngine;

  public class PartObject : ClickableSheetElement
  {
    [NonSerialized] public Transform transform;

    [SerializeField] private TextMeshPro partNameLabel;
    [SerializeField] private RectTransform partNameRectTransform;
    [SerializeField] private BoxCollider2D boxCollider;

    private BracketObject bracketObject;

    public RectTransform PartNameRectTransform { get { return partNameRectTransform; } }
    public string PartNameText { get { return partNameLabel.text; } }
    public Part Part { get { return part; } }


    private Part part;


    void Awake()
    {
      transform = base.transform;
    }

    public void Setup(Transform parentTransform, Part part, bool useAbbreviatedName, bool drawOnlyBrackets = false)
    {
      this.part = part;
      transform.SetParent(parentTransform, false);
      // The abbreviated name is used only when it is requested and is not null or empty; otherwise
      // the full name is shown.
      partNameLabel.text = useAbbreviatedName && !string.IsNullOrEmpty(part.AbbreviatedName) ? part.AbbreviatedName : part.Name;
      if (drawOnlyBrackets) partNameLabel.text = "";
      partNameLabel.gameObject.SetActive(!drawOnlyBrackets);

      if (part.Staves.Count > 1)
      {
        bracketObject = ScorePools.Brackets.GetWithoutActivating();
        bracketObject.Setup(transform, true, true);
      }
    }


    public float GetPreferredWidth()
    {
      return partNameLabel.preferredWidth;
    }

    public void DestroyPart()
    {
      if (bracketObject != null)
      {
        ScorePools.Brackets.AddWithoutDeactivating(bracketObject);
        bracketObject = null;
      }

      ScorePools.PartObjects.AddWithoutDeactivating(this);
    }

    public void PositionPartObject(float x, float y, Part part, float widestPartNameLength, SheetConfig sheetConfig)
    {
      float height = part.Staves.Count * (sheetConfig.StaffHeight + 2 * sheetConfig.StaffVerticalMargin) +
                     (part.Staves.Count - 1) * sheetConfig.MultipleStavesYSpaceBetweenStaves;

      // Centres the object on the whole staff group. With one staff, height is StaffHeight + 2 *
      // margin, so the shift is zero; each extra staff moves it down by half of one staff block
      // plus the spacing.
      y += sheetConfig.StaffHeight / 2.0f + sheetConfig.StaffVerticalMargin - height / 2.0f;
      transform.localPosition = new Vector3(x, y, 0);

      partNameRectTransform.localScale = new Vector3(sheetConfig.PartNameTextScale, sheetConfig.PartNameTextScale, 1);

      // The width is capped at the widest name divided by the scale, because sizeDelta is in
      // unscaled units. The width is set before preferredHeight is read, so the height follows any
      // wrapping at that width.
      Vector2 textSize = new Vector2(Mathf.Min(partNameLabel.preferredWidth, widestPartNameLength / sheetConfig.PartNameTextScale), 0);
      partNameRectTransform.sizeDelta = textSize;
      textSize.y = partNameLabel.preferredHeight;
      partNameRectTransform.sizeDelta = textSize;
      textSize *= sheetConfig.PartNameTextScale;

      // Right-aligns the label, so its right edge sits at widestPartNameLength.
      float textX = widestPartNameLength - textSize.x;
      partNameRectTransform.localPosition = new Vector3(textX, 0, 0);

      Vector2 boxColliderOffset = new Vector2(textSize.x / 2 + textX, 0);
      textSize += new Vector2(25, 25);
      // The padding and minimum size keep short names clickable.
      textSize.x = Mathf.Max(textSize.x, 100);
      textSize.y = Mathf.Max(textSize.y, 70);
      boxCollider.size = textSize;
      boxCollider.offset = boxColliderOffset;

      if (bracketObject != null)
      {
        Vector3 localPos = new Vector3(widestPartNameLength + sheetConfig.PartNameSpacePaddingX, 0, 0);
        bracketObject.Position(localPos, height, sheetConfig.PartNameBracketWidth / 2, sheetConfig.BracketLineThickness, 90);
      }
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
      highlight.SpriteRenderer.sprite = highlight.StraightOutline;

      // The inverse scale cancels this object's scale, and dividing by it applies that scale to
      // the collider size. For example, a scale of 0.5 gives the highlight a scale of 2 and half
      // the collider size, so it covers the collider exactly.
      Vector3 thisScale = transform.localScale;
      thisScale.x = 1 / thisScale.x;
      thisScale.y = 1 / thisScale.y;
      highlight.transform.localScale = thisScale;
      var highlightColliderSize = boxCollider.size;
      highlightColliderSize.x /= thisScale.x;
      highlightColliderSize.y /= thisScale.y;
      highlight.SpriteRenderer.size = highlightColliderSize;
      highlight.transform.localPosition = boxCollider.offset;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
      return SheetActionsUtils.PointerHitType.PartObject;
    }
  }
