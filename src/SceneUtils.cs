/*
 * Assigns a layer to a transform's object and, by recursion, to every descendant; the string
 * overload resolves the layer name first.
 */
using UnityEngine;

public class SceneUtils {
    public static void SetLayerRecursively(Transform trans, string layerName) {
        var layer = LayerMask.NameToLayer(layerName);
        SetLayerRecursively(trans, layer);
    }
    public static void SetLayerRecursively(Transform trans, int layer) {
        trans.gameObject.layer = layer;
        foreach(Transform t in trans) {
            SetLayerRecursively(t, layer);
        }
    }
}
