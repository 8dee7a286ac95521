/*
 * Changes only a UI graphic's alpha; Color is a struct, so it is copied, edited and assigned back.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GraphicExtensions {

    public static void SetAlpha(this Graphic graphic, float alpha) {
        Color c = graphic.color;
        c.a = alpha;
        graphic.color = c;
    }
}
