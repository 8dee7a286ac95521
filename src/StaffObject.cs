/*
 * Manages one staff: its measure objects and a set of background sprite children, one per measure
 * line, laid out down the page. Setup must run before backgrounds are created or reused, because
 * positioning reads sheetConfig and the shared DynamicValuesConfig. Each background processed
 * moves the shared Position.y down by half a staff height plus the vertical margin, so backgrounds
 * and staffs laid out in sequence stack downward. DestroyStaff returns measures, backgrounds and
 * the staff itself to ScorePools for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class StaffObject : MonoBehaviour {
  [System.NonSerialized]
  public List<MeasureObject> MeasureObjects;
  [SerializeField]
  public Transform StaffBackgroundsParent;
  [System.NonSerialized]
  public new Transform transform;

  SheetConfig sheetConfig;
  DynamicValuesConfig dynamicValuesConfig; //modificable, managed outside because it's shared between staffs

  void Awake() {
    transform = base.transform;
  }

  public void Setup(SheetConfig sheetConfig, DynamicValuesConfig config) {
    this.sheetConfig = sheetConfig;
    dynamicValuesConfig = config;

    if (MeasureObjects == null) { //not null if loaded from pool
      MeasureObjects = new List<MeasureObject>();
    }

    return;
  }

  public void DestroyStaff() {
    foreach (MeasureObject mo in MeasureObjects) {
      mo.DestroyMeasure();
    }
    // Emptied so that a staff reused from the pool keeps an empty list, which Setup then keeps as
    // it is.
    MeasureObjects.Clear();

    // Walks from last to first because unparenting removes a child and would shift the indices of
    // the ones after it.
    for (int i = StaffBackgroundsParent.childCount - 1; i >= 0; i--) {
      Transform t = StaffBackgroundsParent.GetChild(i);
      ScorePools.StavesTextures.AddWithoutDeactivating(t);
      t.SetParent(null);
    }

    ScorePools.StaffObjects.AddWithoutDeactivating(this);
  }

  public void UpdateStaffSprite(Sprite staffSprite) {
    foreach (Transform t in StaffBackgroundsParent) {
      SpriteRenderer r = t.GetComponent<SpriteRenderer>();
      r.sprite = staffSprite;
    }
  }

  /// <summary>
  /// Returns the trailing backgrounds beyond nMeasureLines to the pool; a zero or negative excess
  /// does nothing. Returned children are unparented from here.
  /// </summary>
  public void DeleteExcessStaffBackgrounds(int nMeasureLines) {
    int excessBackgrounds = StaffBackgroundsParent.childCount - nMeasureLines;
    // Example: with 5 children and 3 lines the excess is 2. When i=2 it takes index 3, then
    // childCount drops to 4, and when i=1 it takes index 3 again, which was originally index 4.
    for (int i = excessBackgrounds; i > 0; i--) {
      Transform t = StaffBackgroundsParent.GetChild(StaffBackgroundsParent.childCount - i);
      ScorePools.StavesTextures.AddWithoutDeactivating(t);
      t.SetParent(null);
    }
  }

  /// <summary>
  /// Reuses the child at indexOfMeasureLine with the new sprite if it exists, otherwise takes one
  /// from the pool; either way it is placed at the current shared y, which then moves down.
  /// </summary>
  public void CreateOrReuseStaffBackgroundLine(Sprite staffSprite, int indexOfMeasureLine, float staffWidth, float widestPartNameLength) {
    Transform sbt;
    if (indexOfMeasureLine < StaffBackgroundsParent.childCount) {
      sbt = StaffBackgroundsParent.GetChild(indexOfMeasureLine);
      SpriteRenderer r = sbt.GetComponent<SpriteRenderer>();
      r.sprite = staffSprite;
    } else {
      sbt = InstantiateStaffBackground(staffSprite);
    }

    ProcessStaffBackground(sbt, staffWidth, widestPartNameLength);
  }

  void ProcessStaffBackground(Transform staffBackgroundTransform, float staffWidth, float widestPartNameLength) {
    // Left edge equals the staff's centering offset within the sheet plus part-name padding, name
    // width and bracket width. Example: SheetWidth 20, staffWidth 16, padding 0.5, name 2, bracket
    // 0.3 gives -2 + 0.5 + 2 + 0.3 = 0.8.
    float x = -(sheetConfig.SheetWidth - staffWidth) / 2 + sheetConfig.PartNameSpacePaddingX + widestPartNameLength + sheetConfig.PartNameBracketWidth;
    PositionStaffBackground(staffBackgroundTransform, x, dynamicValuesConfig.Position.y, staffWidth);
    // Runs after positioning, so the next background processed, on this staff or another sharing
    // the config, lands lower.
    dynamicValuesConfig.Position.y -= sheetConfig.StaffHeight / 2 + sheetConfig.StaffVerticalMargin;
  }

  Transform InstantiateStaffBackground(Sprite staffSprite) {
    Transform t = ScorePools.StavesTextures.GetWithoutActivating();
    t.SetParent(StaffBackgroundsParent, worldPositionStays: false);
    SpriteRenderer r = t.GetComponent<SpriteRenderer>();
    r.sprite = staffSprite;
    return t;
  }

  void PositionStaffBackground(Transform t, float x, float y, float width) {
    // For a sprite like GenerateSprite's, 1 pixel wide at 1 pixel per unit, x scale gives the
    // width in units and y scale turns StaffHeightInPixels units into StaffHeight.
    t.localScale = new Vector3(width, sheetConfig.StaffHeight / sheetConfig.StaffHeightInPixels, 1);
    t.localPosition = new Vector3(x, y, 1);
  }
}
