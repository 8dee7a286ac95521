/*
 * Lays out the final barline from two bars as tall as the staff lines. One bar is at the origin
 * and the other is shifted left by the thin-bar offset.
 */
using UnityEngine;

public class ScoreEndSignObject : MonoBehaviour
{
    [SerializeField] public Transform ThinVerticalBar;
    [SerializeField] public Transform ThickVerticalBar;

    public void Setup(SheetConfig sheetConfig)
    {
        ThinVerticalBar.localScale = new Vector3(sheetConfig.ThickVerticalBarXScale, sheetConfig.HeightOfLinesSection, 1);
        ThinVerticalBar.localPosition = Vector3.zero;
        
        ThickVerticalBar.localScale = new Vector3(sheetConfig.ThinVerticalBarXScale, sheetConfig.HeightOfLinesSection, 1);
        ThickVerticalBar.localPosition = new Vector3(-sheetConfig.ThinVerticalBarXOffset, 0f, 0f);
    }
}
