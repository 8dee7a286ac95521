/*
 * Converts a camera's view into world-space sizes and tests whether a world point falls inside the
 * viewport.
 */
using UnityEngine;

public static class CameraExtensions {

    public static Vector2 GetViewportSizeInWorldUnits(this Camera cam) {
        // Compute the size of the plane the viewport is on
        Vector3 topLeft = cam.ViewportToWorldPoint(new Vector3(0, 0, cam.nearClipPlane));
        Vector3 topRight = cam.ViewportToWorldPoint(new Vector3(1, 0, cam.nearClipPlane));
        Vector3 bottomRight = cam.ViewportToWorldPoint(new Vector3(1, 1, cam.nearClipPlane));
        // Width is measured between viewport x 0 and 1 at y 0, and height between y 0 and 1 at x
        // 1, both on the near clip plane.
        return new Vector2((topRight - topLeft).magnitude, (bottomRight - topRight).magnitude);
    }

    public static Vector2 GetScreenSizeInWorldUnits(this Camera cam) {
        Vector3 botLeft = cam.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRight = cam.ViewportToWorldPoint(new Vector3(1, 1, 0));
        return new Vector2(topRight.x - botLeft.x, topRight.y - botLeft.y);
    }

    public static Vector2 GetViewHalfSizeInPixels(this Camera cam) {
        // Half-height is orthographicSize and half-width scales it by the screen aspect; size 5 on
        // a 1920 by 1080 screen gives about 8.89 by 5.
        return new Vector2(cam.orthographicSize * Screen.width / Screen.height, cam.orthographicSize);
    }

    public static bool IsWorldPointVisible(this Camera cam, Vector3 worldPoint, bool visibleIfBehind = false) {
        var pos = cam.WorldToViewportPoint(worldPoint);

        if (pos.x < 0 || pos.x > 1 || pos.y < 0 || pos.y > 1 || (!visibleIfBehind && pos.z < 0)) {
            return false;
        }

        return true;
    }
}
