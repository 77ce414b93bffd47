/*
 * Shows a temporary banner for a played action card. The static Show loads the prefab and parents
 * it to the left anchor for offense cards or the right anchor for any other play type. It then
 * binds the card data and runs the instance Show, which slides Container in, holds it, slides it
 * back out and destroys the object. The returned YieldInstruction lets a coroutine wait until the
 * banner is gone.
 */
using System;
using DG.Tweening;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ActionCardToast : MonoBehaviour
{
    #region Nested Type: Alignment

    public enum Alignment
    {
        Left,
        Right
    }

    #endregion

    #region Framework Methods

    protected void Awake()
    {
        // The container starts off-screen at X -360, so the first tween in Show slides it from
        // there to zero.
        Container.anchoredPosition3D = new Vector3(-360, 0, 0);
    }

    #endregion

    #region Helper Methods

    public static YieldInstruction Show(RActionCardInstance cardInstance)
    {
        var toastPrefab = ObjMgr.Instance.InstantiateFromResources<ActionCardToast>("Prefabs/Gameplay/ActionCardToast");
        var rt = toastPrefab.GetComponent<RectTransform>();
        var parent = cardInstance.PlayType == PlayType.Offense ? GameUI.Instance.LeftToastAnchor :
                     GameUI.Instance.RightToastAnchor;

        rt.SetParent(parent, false);
        rt.anchoredPosition3D = Vector3.zero;

        toastPrefab.Bind(cardInstance);

        return toastPrefab.Show();
    }

    public void Bind(RActionCardInstance cardInstance)
    {
        Name.text = cardInstance.Name;
        Description.text = cardInstance.Description;

        if (!String.IsNullOrEmpty(cardInstance.Media))
        {
            CardImage.sprite = Resources.Load<Sprite>("Textures/Cards/Action/Diamond/" + cardInstance.Media);
        }

        TitleBackground.color = NBAUtil.GetPlayTypeColor(cardInstance.PlayType);

        // Non-offense toasts are mirrored with an X scale of -1. The text and image children get
        // the same scale on the next lines, and the two flips cancel out, so their content still
        // reads normally.
        transform.localScale = cardInstance.PlayType == PlayType.Offense ? Vector3.one : new Vector3(-1, 1, 1);

        Name.transform.localScale = transform.localScale;
        // Because the toast is mirrored, the name aligns to the right for offense and to the left
        // otherwise, so it sits on the same visual side.
        Name.alignment = cardInstance.PlayType == PlayType.Offense ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft;
        Description.transform.localScale = transform.localScale;
        CardImage.transform.localScale = transform.localScale;
    }

    public YieldInstruction Show()
    {
        var seq = DOTween.Sequence();
        // This captures the off-screen start position from Awake so the slide-out returns there.
        // The whole run takes 0.2 + 2 + 0.2 = 2.4 seconds.
        var pos = Container.anchoredPosition3D;

        seq.Append(DOTween.To(()=> { return Container.anchoredPosition3D; }, x=> { Container.anchoredPosition3D = x; }, Vector3.zero, 0.2f));
        seq.AppendInterval(2f);
        seq.Append(DOTween.To(() => { return Container.anchoredPosition3D; }, x => { Container.anchoredPosition3D = x; }, pos, 0.2f));
        seq.AppendCallback(() =>
        {
            // The callback runs after both slides, so the object is destroyed only once it is back
            // off-screen.
            ObjMgr.Instance.Destroy(gameObject);
        });

        return seq.WaitForCompletion();
    }

    #endregion

    #region Fields

    public RectTransform Container;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public Image CardImage;
    public Image TitleBackground;

    #endregion
}
