/*
 * Modal wait screen that shows a title, a hint from Hints and an optional image while an async
 * operation runs, then closes itself. Configure fills the text and image and makes the panel
 * transparent. AnimateIn and AnimateOut fade the panel over 0.1 seconds while the base animation
 * runs. OnDisplay starts the coroutine that waits on the operation.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;
using CoreExtensions;
using UnityEngine.UI;
using OBDALIA.ObjectRegistry;
using TC.Data;
using OBDALIA.Utils;
using I2.Loc;


public class PleaseWaitView : BaseView<PleaseWaitView.Input, bool>
{
    public enum WaitImageType
    {
        DEFAULT,
        SAVING_DECK,
    };

    public class Input
    {
        public string Title;
        public IAsyncOp Op;
        public WaitImageType WaitImageType;
    };

    // Assigned at design
    public CanvasGroup Panel;
    public TextMeshProUGUI Title;
    public LoadingBar LoadingBar;
    public TextMeshProUGUI HintText;
    public Image WaitingImage;

    public override void OnDisplay(bool firstAppearance)
    {
        StartCoroutine(WaitForOp());
    }

    public override IEnumerator AnimateIn()
    {
        // The base animation runs as its own coroutine, and this one waits only for the fade.
        StartCoroutine(base.AnimateIn());
        yield return Panel.DOFade(1.0F, 0.1F).WaitForCompletion();
    }

    public override IEnumerator AnimateOut()
    {
        StartCoroutine(base.AnimateOut());
        yield return Panel.DOFade(0.0F, 0.1F).WaitForCompletion();
    }

    protected IEnumerator WaitForOp()
    {
        // With no operation the coroutine ends without closing the view.
        if (_data.Op != null)
        {
            yield return this.WaitFor(_data.Op);
            Close();
        }
        else
        {
            yield return null;
        }
    }

    public override void WillDestroy()
    {
    }

    public override void Configure(Input data)
    {
        base.Configure(data);
        Title.text = _data.Title;
        HintText.text = Hints.GetHint();
        LoadWaitingImage();

        // Starts fully transparent so AnimateIn can fade it in.
        Panel.alpha = 0.0F;
    }

    private void LoadWaitingImage()
    {
        // DEFAULT keeps the image set in the prefab. Other types load a sprite from
        // Textures/PleaseWait/; SAVING_DECK, for example, loads saving_deck, and a missing sprite
        // leaves the image as it is.
        if (Data.WaitImageType != PleaseWaitView.WaitImageType.DEFAULT)
        {
            string path = "Textures/PleaseWait/";

            switch (Data.WaitImageType)
            {
                case PleaseWaitView.WaitImageType.SAVING_DECK:
                    path += "saving_deck";
                    break;
            }

            var sprite = Resources.Load<Sprite>(path);

            if (sprite != null)
            {
                WaitingImage.sprite = sprite;
            }
        }
    }
}
