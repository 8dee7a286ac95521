/*
 * Builds, once, a pool of highlight objects from a prefab, kept under a parent object inside the
 * help dialog.
 */
using System;
using UnityEngine;

public static class HelpPools
{
    public static ObjectPool<Transform> HelpHighlights;

    private static GameObject highlightPrefab;

    private static Transform poolParent;

    public static void Initialize(Transform helpDialogTransform, GameObject prefab)
    {
        // Unity's null check also matches a destroyed parent, so the pool is rebuilt after the
        // help dialog is destroyed.
        if (poolParent != null)
        {
            return;
        }

        poolParent = new GameObject("HelpPool").transform;
        poolParent.SetParent(helpDialogTransform);
        highlightPrefab = prefab;

        HelpHighlights = new ObjectPool<Transform>(() => UnityEngine.Object.Instantiate(highlightPrefab).transform,
            obj => obj.gameObject.SetActive(true),
            obj =>
            {
                obj.gameObject.SetActive(false);
                obj.SetParent(poolParent, false);
            });
    }
}
