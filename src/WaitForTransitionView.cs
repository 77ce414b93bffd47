/*
 * Shows a bold message over a blank transition background and fades the message out when the view
 * animates away. Awake creates the background and finds its Canvas. Configure relies on that
 * Canvas, so it must run after Awake.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WaitForTransitionView : BaseView<WaitForTransitionView.Input, bool>
{
    public class Input
    {
        public string Message;
    }

    public TextMeshProUGUI MessageText;
    private BaseTransitionAnimation _bgScript;
    private Canvas _bgCanvas;

    public override void Awake()
    {
        base.Awake();
        // Loads the blank transition prefab from Resources by joining SceneTransition's path and
        // name, then instantiates it through ObjMgr.
        _bgScript = ObjMgr.Instance.Instantiate<BaseTransitionAnimation>(Resources.Load<GameObject>(SceneTransition.PrefabPath + SceneTransition.BlankTransition));
        _bgCanvas = _bgScript.GetComponentInChildren<Canvas>();
    }

    public override void OnDisplay(bool firstAppearance)
    {
    }

    public override void WillDestroy()
    {
    }

    public override IEnumerator AnimateOut()
    {
        Color messageColor = MessageText.color;
        DOTween.To(() => MessageText.color,
            (x) => MessageText.color = x,
            new Color(messageColor.r, messageColor.g, messageColor.b, 0),
            0.3f);

        yield return new WaitForSeconds(0.35f);
    }

    public override void Configure(Input data)
    {
        base.Configure(data);
        MessageText.text = "<b>" + data.Message + "</b>";
        // The label is moved onto the background Canvas, then its scale is reset and it is placed
        // 600 units below the Canvas centre.
        MessageText.gameObject.transform.SetParent(_bgCanvas.transform);
        MessageText.gameObject.transform.localScale = Vector3.one;
        MessageText.gameObject.transform.localPosition = new Vector3(0, -600, 0);
    }
}
