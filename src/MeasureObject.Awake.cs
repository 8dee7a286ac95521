/*
 * Copies the component's Transform into the measure's own transform field on wake.
 */
using UnityEngine;

public partial class MeasureObject : ClickableSheetElement {
    private void Awake() {
        this.transform = base.transform;
    }
}
