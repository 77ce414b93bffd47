/*
 * Handles one action card in the hand. Bind shows the card's data and resets it to unactivated.
 * Holding a pointer down fills ActivationProgress, and after HOLD_TO_ACTIVE_DURATION seconds the
 * card is played through UserGameController.Local. A CanvasGroup cover dims the card and blocks
 * input: alpha 0 means usable, 0.5 means disabled and 1 means activated. The IsActivated setter
 * attaches and detaches the long-press handlers, so presses register only after Bind has run.
 */
using System;
using DG.Tweening;
using TC;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionCardUI : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Amount (in seconds) the user needs to hold down a pointer to activate a action card.
    /// </summary>
    private const float HOLD_TO_ACTIVE_DURATION = 0.5f;

    #endregion

    #region Framework Methods

    protected void Awake()
    {
        // The handler is added at runtime with taps turned off. It begins reporting a long press
        // after 0.25 s, while activation is measured against the 0.5 s constant.
        _eh = gameObject.AddComponent<EventHandler>();
        _eh.TapEnabled = false;
        _eh.LongPressEnabled = true;
        _eh.LongPressThreshold = 0.25f;
    }

    protected void OnDestroy()
    {
        // make sure to clear events on the EventHandler when this card is destroyed

        if (ActivationProgress != null)
        {
            // The fill is reset so a destroyed card leaves no half-filled progress bar.
            ActivationProgress.fillAmount = 0.0f;
        }

        if (_eh != null)
        {
            _eh.LongPressUpdate -= OnLongPressUpdate;
            _eh.LongPressStops -= OnLongPressStops;
        }
    }

    #endregion

    #region Helper Methods

    public void Bind(RActionCardInstance cardInstance)
    {
        _card = cardInstance;

        Name.text = cardInstance.Name;
        Description.text = cardInstance.Description;

        if (!String.IsNullOrEmpty(cardInstance.Media))
        {
            CardImage.sprite = Resources.Load<Sprite>("Textures/Cards/Action/Diamond/" + cardInstance.Media);
        }

        TitleBackground.color = NBAUtil.GetPlayTypeColor(cardInstance.PlayType);
        ActivationProgress.color = NBAUtil.GetPlayTypeHighlightColor(cardInstance.PlayType);

        // Going through the setter clears the cover to alpha 0, makes the toggle interactable
        // again and subscribes the long-press handlers.
        IsActivated = false;
    }

    public void ToggleVisualization(bool enabled)
    {
        if (enabled)
        {
            // A selected card's Glow moves from Container up to the card's parent as its last
            // sibling, so it draws above neighbouring cards. On deselect the Glow goes back under
            // Container and Cover is raised above it. Passing true keeps the Glow at the same
            // place on screen.
            Glow.transform.SetParent(transform.parent, true);
            Glow.transform.SetAsLastSibling();
        }
        else
        {
            Glow.transform.SetParent(Container, true);
            Cover.transform.SetAsLastSibling();
        }
    }

    public void Activate()
    {
        // The glow is dropped before activation so an activated card never stays highlighted.
        ToggleVisualization(false);

        IsActivated = true;
        UserGameController.Local.PlayCard(_card);
    }

    public void Disable(bool animate = true)
    {
        // An activated card keeps its full cover, so Disable and Enable leave it unchanged.
        if (IsActivated)
        {
            return;
        }

        UpdateCover(0.5f, animate);
    }

    public void Enable(bool animate = true)
    {
        if(IsActivated)
        {
            return;
        }

        UpdateCover(0.0f, animate);
    }

    private void UpdateCover(float alpha, bool animate = true)
    {
        // The cover takes input whenever its target alpha is nonzero, so both 0.5 and 1 block the
        // card. This is set at once, even while the fade is still running.
        Cover.interactable = !(alpha == 0.0f);
        Cover.blocksRaycasts = Cover.interactable;

        if (animate)
        {
            DOTween.To(() => { return Cover.alpha; }, x => { Cover.alpha = x; }, alpha, 0.25f);
        }
        else
        {
            Cover.alpha = alpha;
        }
    }
        
    private void OnLongPressUpdate(EventHandler eh, float time)
    {
        // Presses are ignored while the cover is even partly visible, including during the fade
        // from 0.5 down to 0 after Enable.
        if (IsActivated || Cover.alpha > 0.0f)
        {
            return;
        }

        // For example, a hold of 0.25 s gives a fill of 0.5, and 0.5 s gives a full bar.
        ActivationProgress.fillAmount = time / HOLD_TO_ACTIVE_DURATION;

        // if held for a certain threshold, play card
        if(time >= HOLD_TO_ACTIVE_DURATION)
        {
            // remove longpress update listeners since the user has already pressed
            // we do not need any more events from them.
            _eh.LongPressUpdate -= OnLongPressUpdate;

            ActivationProgress.fillAmount = 0.0f;
            Activate();
        }
    }

    private void OnLongPressStops(EventHandler eh, float time)
    {
        // Releasing before the threshold empties the bar, so the next press starts from zero.
        ActivationProgress.fillAmount = 0.0f;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Flag to check whether this card was activated. If activated, the card can no longer
    /// be used during the current turn.
    /// </summary>
    public bool IsActivated
    {
        get { return _isActivated; }
        set
        {
            _isActivated = value;
            // Setting IsActivated updates the toggle, the cover alpha (1 when activated, 0 when
            // not) and the long-press subscriptions together, so these never get out of step with
            // the flag.
            Toggle.interactable = !_isActivated;
            UpdateCover(_isActivated ? 1.0f : 0.0f);

            if(_isActivated)
            {
                // Turning the toggle off lets the toggle group drop the selection when the card is
                // spent.
                Toggle.isOn = false;
                _eh.LongPressUpdate -= OnLongPressUpdate;
                _eh.LongPressStops -= OnLongPressStops;
            }
            else
            {
                _eh.LongPressUpdate += OnLongPressUpdate;
                _eh.LongPressStops += OnLongPressStops;
            }
        }
    }

    #endregion

    #region Fields

    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public Image CardImage;
    public Image TitleBackground;
    public Image ActivationProgress;
    public CanvasGroup Cover;
    public Image Glow;
    public RectTransform Container;
    public Toggle Toggle;

    #endregion

    #region Backing Fields

    private EventHandler _eh;

    /// <summary>
    /// This stays out of Unity serialization, and only Bind sets it.
    /// </summary>
    [NonSerialized]
    private RActionCardInstance _card;

    private bool _isActivated;

    #endregion
}
