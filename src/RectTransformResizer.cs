using UnityEngine;


public static class RectTransformResizer{
    /// <summary>
    /// Stretchs the width to the parent.
    /// Assumes the pivot is set correctly.
    /// </summary>
    public static void StretchWidthToParent(this RectTransform rt){
        // Anchors span the parent's full width at its vertical middle; height is kept from
        // sizeDelta.
        rt.anchorMin = new Vector2(0,.5f);
        rt.anchorMax = new Vector2(1f,.5f);

        rt.anchoredPosition = new Vector2(0,0);
        rt.offsetMax = new Vector3(0,rt.offsetMax.y);
        rt.offsetMin = new Vector3(0,rt.offsetMin.y);
        
        // Set acts on a copy of the struct, so these last lines leave the RectTransform unchanged.
        var sizeDelta = rt.offsetMax;
        sizeDelta.Set(0,0);
        rt.offsetMin.Set(0,0);
    }

    /// <summary>
    /// Stretchs to parent.
    /// Assumes the pivot is set correctly.
    /// </summary>
    public static void StretchToParent(RectTransform rt){
        // Anchors at both corners plus zero offsets make the rect match the parent exactly.
        rt.anchorMin = new Vector2(0,0);
        rt.anchorMax = new Vector2(1f,1f);

        rt.anchoredPosition = new Vector2(0,0);
        rt.offsetMax = new Vector3(0,0);
        rt.offsetMin = new Vector3(0,0);
        
        var sizeDelta = rt.offsetMax;
        sizeDelta.Set(0,0);
        rt.offsetMin.Set(0,0);
    }
}
