/*
 * Finds the collider whose bounds center lies nearest to a given collider's center by growing an
 * overlap sphere until something other than that collider turns up. The public overloads only
 * choose whether a layer mask and a validity predicate reach the shared private search. The radius
 * is multiplied by radiusIncrement on each pass, and the search returns null once the radius
 * passes finalRadius.
 */
using Functional;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ColliderExtensions {

    public static Collider GetClosestCollider(this Collider collider, float initialRadius, float finalRadius, float radiusIncrement) {
        return getClosestCollider(collider, initialRadius, finalRadius, radiusIncrement, null, null);
    }

    public static Collider GetClosestCollider(this Collider collider, float initialRadius, float finalRadius, float radiusIncrement, int? layers) {
        return getClosestCollider(collider, initialRadius, finalRadius, radiusIncrement, layers, null);
    }

    public static Collider GetClosestCollider(this Collider collider, float initialRadius, float finalRadius, float radiusIncrement, Func<Collider, bool> isValid) {
        return getClosestCollider(collider, initialRadius, finalRadius, radiusIncrement, null, isValid);
    }

    public static Collider GetClosestCollider(this Collider collider, float initialRadius, float finalRadius, float radiusIncrement, int? layers, Func<Collider, bool> isValid) {
        return getClosestCollider(collider, initialRadius, finalRadius, radiusIncrement, layers, isValid);
    }

    private static Collider getClosestCollider(Collider collider, float initialRadius, float finalRadius, float radiusIncrement, int? layers, Func<Collider, bool> isValid) {
        Vector3 pointA = collider.bounds.center;

        float currRadius = initialRadius;
        IEnumerable<Collider> nearColliders = null;

        // The radius grows only when radiusIncrement is above 1; with initial radius 1, increment
        // 2 and final radius 5 the spheres are 1, 2 and 4.
        while (currRadius <= finalRadius) {
            Collider[] result;

            if (layers.HasValue) {
                result = Physics.OverlapSphere(pointA, currRadius, (int)layers);
            } else {
                result = Physics.OverlapSphere(pointA, currRadius);
            }
            if (result.Length > 0) {
                if (isValid != null) {
                    // A caller-supplied isValid is applied together with the self filter, so the
                    // collider itself never counts as a hit.
                    nearColliders = result.Filter(c => c != collider && isValid(c));
                } else {
                    nearColliders = result.Filter(c => c != collider);
                }

                // Probing the first element tells whether any collider survived the filter.
                if (nearColliders.GetEnumerator().MoveNext()) {
                    break;
                }
            }

            currRadius *= radiusIncrement;
        }

        // A break leaves the radius within range, so exceeding it means no pass found a hit.
        if (currRadius > finalRadius) {
            return null;
        }

        Collider closest = null;
        float minSqrDist = Mathf.Infinity;
        foreach (var currC in nearColliders) {
            if (currC == collider) {
                continue;
            }

            Vector3 pointB = currC.bounds.center;
            // Squared distances keep the same ordering as true distances and avoid a square root.
            float currSqrDist = (pointB - pointA).sqrMagnitude;
            if (minSqrDist > currSqrDist) {
                minSqrDist = currSqrDist;
                closest = currC;
            }
        }

        return closest;
    }
}
