/*
 * Presents up to three draft card choices in slots and reacts when one is dragged onto a drop
 * zone. Setup must run first: it stores the caller's chosen-card callback and wires the drop zone
 * and each slot's drag start and end back to this component. Starting a drag fades in the deck
 * cover and spawns a callout particle effect; ending a drag waits briefly and hides it again
 * unless a drop was handled in the meantime. A drop splits the slots into the chosen one and the
 * rejected ones and reports them through OnCardChosen, and the AnimateOut coroutines later use
 * that split to animate each group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;
using CoreExtensions;

public class ArenaDraftCardChoices : MonoBehaviour
{
    public ArenaDraftCardChoiceSlot Slot0;
    public ArenaDraftCardChoiceSlot Slot1;
    public ArenaDraftCardChoiceSlot Slot2;
    public CanvasGroup DeckCover;
    protected ParticleSystem _calloutEffect;
    public GameObject CalloutEffectPrefab;
    public GameObject ChosenCardEffectPrefab;
    public ArenaDraftDropZone CardDropZone;

    public Action<Card, List<Card>> OnCardChosen;

    protected List<ArenaDraftCardChoiceSlot> _recentlyRejectedSlots;
    protected ArenaDraftCardChoiceSlot _recentlyChosenSlot;
    protected bool _handlingOnCardChosen;

    /// <summary>
    /// A new array is built on every read, always in the order Slot0, Slot1, Slot2, so index i in
    /// ConfigureChoices means the same slot each time.
    /// </summary>
    protected ArenaDraftCardChoiceSlot[] _slots
    {
        get
        {
            return new ArenaDraftCardChoiceSlot[] { Slot0, Slot1, Slot2 };
        }
    }

    public void Setup(Action<Card, List<Card>> onCardChosen)
    {
        DeckCover.alpha = 0;
        OnCardChosen = onCardChosen;
        // The drop zone calls back with the dropped card's data, which InternalOnCardChosen then
        // matches against the slots by Id.
        CardDropZone.DropCallback = new Action<Card>(InternalOnCardChosen);
        foreach (var slot in _slots)
        {
            slot.OnBeginDrag = new Action(OnBeginDrag);
            slot.OnEndDrag = new Action(OnEndDrag);
        }
    }

    public void ConfigureChoices(ArenaSession.Draft.Round draftRound)
    {
        // Cards are placed by position in the round, so a round with fewer than three cards leaves
        // the remaining slots as they were.
        for (int i = 0; i < draftRound.Cards.Length; i++)
        {
            ArenaDraftCardChoiceSlot slot = _slots[i];
            Card card = draftRound.Cards[i];
            slot.Configure(card);
        }
    }

    protected void OnBeginDrag()
    {
        EnableCallout();
    }

    protected void OnEndDrag()
    {
        StartCoroutine(AttemptDisableOfCallout());
    }

    protected IEnumerator AttemptDisableOfCallout()
    {
        yield return new WaitForSeconds(.10f); // timing issues with the drop zone recieving an OnDiscard
        // If a drop was handled during that 0.1 s the flag is true, so the callout stays up until
        // AnimateOutChosen clears it; otherwise the miss sound plays and the callout is hidden.
        if (!_handlingOnCardChosen)
        {
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.METERMISS);
            
            DisableCallout();
        }
    }

    protected void InternalOnCardChosen(Card card)
    {
        // Set before the callback runs so that a pending AttemptDisableOfCallout leaves the
        // callout visible; AnimateOutChosen sets it back to false.
        _handlingOnCardChosen = true;
        _recentlyRejectedSlots = new List<ArenaDraftCardChoiceSlot>();
        List<Card> rejectedCards = new List<Card>();
        foreach (var slot in _slots)
        {
            // Matching is by Id, so every slot whose card Id differs from the dropped card is
            // rejected; the rejected lists are rebuilt on each drop.
            if (slot.CardData.Id != card.Id)
            {
                _recentlyRejectedSlots.Add(slot);
                rejectedCards.Add(slot.CardData);
            }
            else if (slot.CardData.Id == card.Id)
            {
                _recentlyChosenSlot = slot;
            }
            else
            {
                Debug.LogError("The card that was chosen isn't any of the slots");
            }
        }
        // Rejected cards are passed in slot order.
        OnCardChosen(card, rejectedCards);
    }

    public IEnumerator AnimateInChoices()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUFFWHOOSH);
        foreach (var slot in _slots)
        {
            // Each slot's entrance starts 0.1 s after the previous one, so this coroutine finishes
            // about 0.3 s after it begins.
            StartCoroutine(slot.EntranceAnimation());
            yield return new WaitForSeconds(.1f);
        }
    }

    public IEnumerator AnimateOutRejected()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.METERHIT2);
        // Relies on the slots recorded by the latest InternalOnCardChosen, so a drop must come
        // first; the rejection animations run side by side and are not awaited.
        foreach (var slot in _recentlyRejectedSlots)
        {
            StartCoroutine(slot.RejectedAnimation());
        }
        yield return null;
    }

    public IEnumerator AnimateOutChosen()
    {
        // Removes earlier chosen-card effects under the drop zone before a new one is spawned.
        foreach (Transform child in CardDropZone.transform)
        {
            Destroy(child.gameObject);
        }

        GameObject clone = ChosenCardEffectPrefab.Instantiate(true);
        clone.transform.SetParent(CardDropZone.transform);
        clone.transform.localPosition = new Vector3(-.4f, -.2f, -6f);
        clone.transform.localEulerAngles = Vector3.zero;
        clone.transform.localScale = Vector3.one * 30f;

        // Clearing the flag lets later drags hide the callout again when they miss.
        _handlingOnCardChosen = false;
        DisableCallout();
        yield return new WaitForSeconds(.20f);
        // The chosen card's view is hidden 0.2 s after the effect spawns, and the coroutine ends
        // about 0.4 s after it starts.
        _recentlyChosenSlot.UIControllerFor(_recentlyChosenSlot.CardData).ViewTransform.gameObject.SetActive(false);
        yield return new WaitForSeconds(.20f);
    }

    protected void EnableCallout()
    {
        DeckCover.DOFade(0.5f, 0.2f);
        // clears prior effects
        foreach (Transform child in DeckCover.transform)
        {
            Destroy(child.gameObject);
        }

        GameObject clone = CalloutEffectPrefab.Instantiate(true);
        clone.transform.SetParent(DeckCover.transform);
        clone.transform.localPosition = new Vector3(-.40f, 4.5f, 0f);
        clone.transform.localEulerAngles = Vector3.zero;
        clone.transform.localScale = new Vector3(32.5f, 32f, 31f);
        // The effect is kept so that DisableCallout can stop the most recently spawned one.
        _calloutEffect = clone.GetComponent<ParticleSystem>();
        _calloutEffect.Play();
    }

    protected void DisableCallout()
    {
        DeckCover.DOFade(0f, 0.2f);
        _calloutEffect.Stop();
    }
}
