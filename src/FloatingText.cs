/*
 * Spawns a short-lived label under GameUI that rises and fades out, then destroys itself. The type
 * picks both the gradient and the base colour. Show returns nothing, so callers cannot wait on it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class FloatingText : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// This is the lifetime in seconds used by the two-argument Show.
    /// </summary>
    public static readonly float DEFAULT_LIFETIME = 1.0f;

    #endregion

    #region Enums

    public enum FloatingTextAnimation
    {
        Slam
    }

    public enum FloatingTextType
    {
        Standard,
        Offense,
        Defense
    }

    #endregion

    #region Helper Methods

    public static void Show(string message, Vector3 worldPos)
    {
        Show(message, worldPos, DEFAULT_LIFETIME);
    }

    public static void Show(string message, Vector3 worldPos, float time, FloatingTextType type = FloatingTextType.Standard)
    {
        var prefab = ObjMgr.Instance.InstantiateFromResources<FloatingText>("Prefabs/Dynamics/FloatingText");
        // If the prefab fails to instantiate, Show does nothing.
        if (prefab == null)
        {
            return;
        }

        prefab.transform.SetParent(GameUI.Instance.transform, false);
        // The label starts at GameUI's position. Only worldPos.y is used, as a local Y target of
        // worldPos.y + 200; for example, y = 100 rises to local Y 300.
        prefab.transform.position = GameUI.Instance.transform.position;
        prefab.Label.text = message ?? string.Empty;
        // The dictionary has an entry for each of the three types, so this lookup finds every enum
        // value.
        prefab.Label.colorGradient = _gradients[type];
        prefab.Label.color = type == FloatingTextType.Standard ? Color.white :
                             type == FloatingTextType.Offense ? Color.red : Color.blue;

        var seq = DOTween.Sequence();

        // OutCirc makes the rise fast at first and slow at the end.
        seq.Insert(0f, prefab.transform.DOLocalMoveY(worldPos.y + 200, time).SetEase(Ease.OutCirc));
        
        // Alpha fades to 0 over the same duration with InCirc, so the text stays mostly visible
        // early on and fades late.
        seq.Insert(0f, DOTween.To(() => { return prefab.Label.color; }, x => { prefab.Label.color = x; }, prefab.Label.color.ColorWithAlpha(0f), time).SetEase(Ease.InCirc));
        
        // Destruction is timed to the end of both tweens.
        seq.InsertCallback(time, () =>
        {
            ObjMgr.Instance.Destroy(prefab.gameObject);
        });
    }

    #endregion

    #region Fields

    public TextMeshProUGUI Label;

    #endregion

    #region Backing Fields

    private static Dictionary<FloatingTextType, VertexGradient> _gradients = new Dictionary<FloatingTextType, VertexGradient>
    {
        { FloatingTextType.Standard, new VertexGradient
        {
            topLeft = new Color(0.7f, 0.7f, 0.7f),
            topRight = new Color(0.7f, 0.7f, 0.7f),
            bottomLeft = new Color(0.5f, 0.5f, 0.5f),
            bottomRight = new Color(0.5f, 0.5f, 0.5f)
        }},

        { FloatingTextType.Offense, new VertexGradient
        {
            topLeft = Color.red,
            topRight = Color.red,
            bottomLeft = new Color(0.7f, 0, 0),
            bottomRight = new Color(0.7f, 0, 0)
        }},

        { FloatingTextType.Defense, new VertexGradient
        {
            topLeft = Color.blue,
            topRight = Color.blue,
            bottomLeft = new Color(0, 0, 0.7f),
            bottomRight = new Color(0, 0, 0.7f)
        }}
    };

    #endregion
}
