/*
 * Casts a 2D ray against one collider alone by moving its GameObject onto layer 31 for the cast
 * and restoring the previous layer afterwards.
 */
using UnityEngine;

public static class Physics2DExtension {

    public static bool Raycast(this Collider2D collider, Ray2D ray, out RaycastHit2D hitInfo, float maxDistance) {
        int prevLayer = collider.gameObject.layer;
        collider.gameObject.layer = 31;
        hitInfo = Physics2D.Raycast(ray.origin, ray.direction, maxDistance, 1 << 31);
        collider.gameObject.layer = prevLayer;

        bool hitSomething = hitInfo.collider != null;
        // A hit on any other collider means something else already occupies layer 31.
        if (hitSomething && hitInfo.collider != collider) {
            Debug.LogError("Collider2D.Raycast() need a unique temp layer to work! Make sure Layer #" + 31 + " is unused!");
            return false;
        }

        return hitSomething;
    }
}
