using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions {

    public static void SetLocalPositionX(this Transform t, float x) {
        var p = t.localPosition;
        t.localPosition = new Vector3(x, p.y, p.z);
    }

    public static void SetLocalPositionY(this Transform t, float y) {
        var p = t.localPosition;
        t.localPosition = new Vector3(p.x, y, p.z);
    }

    public static void SetLocalPositionXY(this Transform t, float x, float y) {
        t.localPosition = new Vector3(x, y, t.localPosition.z);
    }

    public static void AddToLocalPositionX(this Transform t, float x) {
        t.SetLocalPositionX(t.localPosition.x + x);
    }

    public static void AddToLocalPositionY(this Transform t, float y) {
        t.SetLocalPositionY(t.localPosition.y + y);
    }

    public static void SetPositionX(this Transform t, float x) {
        var p = t.position;
        t.position = new Vector3(x, p.y, p.z);
    }

    public static void SetPositionY(this Transform t, float y) {
        var p = t.position;
        t.position = new Vector3(p.x, y, p.z);
    }

    public static void SetPositionXY(this Transform t, float x, float y) {
        t.position = new Vector3(x, y, t.position.z);
    }

    public static void AddToPositionY(this Transform t, float y) {
        t.SetPositionY(t.position.y + y);
    }

    public static void SetLocalScaleY(this Transform t, float y) {
        var s = t.localScale;
        t.localScale = new Vector3(s.x, y, s.z);
    }

    public static void SetLocalScaleXY(this Transform t, float x, float y) {
        t.localScale = new Vector3(x, y, t.localScale.z);
    }

    /// <summary>
    /// Sets x and scales y with it, so the x:y ratio (and the sign of y) stays as it was.
    /// </summary>
    public static void SetLocalScaleXAndKeepAspect2D(this Transform t, float x) {
        var s = t.localScale;
        float ratio = s.x != 0 ? s.y / s.x : 1f;
        t.localScale = new Vector3(x, x * ratio, s.z);
    }

    /// <summary>
    /// Sets y and scales x with it, so the x:y ratio (and the sign of x) stays as it was.
    /// </summary>
    public static void SetLocalScaleYAndKeepAspect2D(this Transform t, float y) {
        var s = t.localScale;
        float ratio = s.y != 0 ? s.x / s.y : 1f;
        t.localScale = new Vector3(y * ratio, y, s.z);
    }

    public static void SetLayerRecursively(this Transform t, int layer) {
        t.gameObject.layer = layer;
        foreach (Transform child in t) {
            child.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// All descendants, depth first; the transform itself is not included.
    /// </summary>
    public static IEnumerable<Transform> IterateChildrenRecursively(this Transform t) {
        foreach (Transform child in t) {
            yield return child;
            foreach (var grandChild in child.IterateChildrenRecursively()) {
                yield return grandChild;
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount still counts them until then.
    /// </summary>
    public static void DestroyAllChildren(this Transform t) {
        foreach (Transform child in t) {
            Object.Destroy(child.gameObject);
        }
    }
}
