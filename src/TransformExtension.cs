/*
 * Helpers for setting the layer on a whole subtree and for casting to RectTransform.
 */
using UnityEngine;

public static class TransformExtension {
    /// <summary>
    /// Sets the layer on every descendant but not on trans itself.
    /// </summary>
    public static void RecursivelySetChildrenLayers(this Transform trans, string layerName) 
    {
        if (trans.childCount == 0)
            return;
        foreach (Transform t in trans) 
        {
            t.gameObject.layer = LayerMask.NameToLayer(layerName);
            t.RecursivelySetChildrenLayers(layerName);
        }
    }

    public static RectTransform AsRT(this Transform trans)
    {
        // Returns null when the transform is not a RectTransform.
        return trans as RectTransform;
    }
}
