/*
 * Extension methods that animate and decorate card views, including facing and flips, punch
 * feedback, dimming, glow prefabs and sheen objects. Facing is stored only in local rotation: zero
 * Euler angles mean up, and 180 degrees on Z means down. DOTween tweens get ids made from the
 * transform's instance id, so a repeated call on the same card kills or completes the previous
 * tween before starting a new one.
 */
using CoreExtensions;
using DG.Tweening;
using UnityEngine;

public static class ViewDynamics
{
    public enum CardFacing
    {
        Up,
        Down
    }

    public enum CardViewGlowEffects
    {
        None,
        RarityTinted,
        Gold, 
        Green,
        New_Notif
    }

    public static Tweener Notify(this ICardView card, float amount = 0.25f)
    {
        return PunchScale(card.transform, amount);
    }

    public static void SetFacing(this ICardView card, CardFacing facing)
    {
        card.transform.localEulerAngles = GetEulerForFacing(facing);
    }

    public static Tweener FlipTo(this ICardView card, CardFacing facing, float duration = 0.35f)
    {
        var id = "FlipTo-" + card.transform.GetInstanceID();
        // Kills any flip still running on this card, so two rotations never fight. The new tween
        // starts from the current angle.
        DOTween.Kill(id);

        var rotation = GetEulerForFacing(facing);

        return card.transform.DOLocalRotate(rotation, duration)
            .OnComplete(() => card.transform.localEulerAngles = rotation)
            .SetId(id);
    }

    public static CardFacing GetCurrentFacing(this ICardView card)
    {
        // Only exactly zero counts as up. Any other angle, including one partway through a flip,
        // reports Down.
        return card.transform.localEulerAngles == Vector3.zero ? CardFacing.Up : CardFacing.Down;
    }

    public static void SetDisabled(this ICardView card, bool disabled)
    {
        if (disabled)
        {
            // Dims the card colours to 0.4 over 0.25 seconds.
            AddColorMultiplier(card, 0.4f);
        }
        else
        {
            RemoveColorMultiplier(card);
        }
    }

    private static void AddColorMultiplier(ICardView card, float multiplier, float duration = 0.25f)
    {
        // The component is added on the first dimming and reused after that.
        var comp = card.transform.gameObject.GetOrAddComponent<MeshColorMultiplier>();
        comp.SetMultiplier(multiplier, duration);
    }

    private static void RemoveColorMultiplier(ICardView card, float duration = 0.25f)
    {
        // A card that was never dimmed has no component, so there is nothing to reset.
        var comp = card.transform.GetComponent<MeshColorMultiplier>();
        if (comp != null)
        {
            comp.ResetMultiplier(duration);
        }
    }

    private static Tweener PunchScale(Transform transform, float amount = 0.25f, float duration = 0.5f, int vibrato = 1)
    {
        var id = "PunchScale-" + transform.GetInstanceID();

        // Finishes any running punch, so the scale returns to its base before the next punch
        // starts from it.
        DOTween.Complete(id);

        var tween = transform.DOPunchScale(Vector3.one * amount, duration, vibrato);
        tween.id = id;
        return tween;
    }

    private static void EnableGlowEffectInternal(ICardView card, CardViewGlowEffects effect, Color colorTint)
    {
        // A card keeps only one child named GlowEffect, so the old one is removed first.
        var existing = card.transform.Find("GlowEffect");
        if (null != existing)
        {
            ObjMgr.Instance.Destroy(existing.gameObject);
        }

        var cardType = card.ViewType;
        var glowResource = "Prefabs/CardEffects/";
        // Only Full views with Green, Gold or RarityTinted, and Condensed views with New_Notif,
        // pick a prefab. Other combinations keep the bare folder path and fall through to the null
        // check below.
        switch (cardType)
        {
            case CardViewType.Full:
                switch (effect)
                {
                    case CardViewGlowEffects.Green:
                        glowResource += "Card_Glow_Green";
                        break;

                    case CardViewGlowEffects.Gold:
                        glowResource += "Card_Glow_Gold";
                        break;

                    case CardViewGlowEffects.RarityTinted:
                        glowResource += "Card_Glow_Greyscale";
                        break;
                }
                break;

            case CardViewType.Condensed:
                switch (effect)
                {
                    case CardViewGlowEffects.New_Notif:
                        glowResource = "Prefabs/CardEffects/New_Card_Glow_Green";
                        break;
                }
                break;
        }

        var glow = ObjMgr.Instance.InstantiateFromResources(glowResource, card.transform);
        if (null != glow)
        {
            glow.name = "GlowEffect";
            // RarityTinted glows are tilted 90 degrees on X. Every other glow keeps the card's
            // orientation.
            glow.transform.localRotation = effect != CardViewGlowEffects.RarityTinted ? Quaternion.identity : Quaternion.Euler(90f, 0f, 0f);
            // Uses the card's world-space forward vector as a local offset of 0.01 units.
            glow.transform.localPosition = card.transform.forward * -.01f;
            // Matches the card's layer, so cameras that cull by layer draw the glow together with
            // the card.
            glow.SetLayerRecursively(card.transform.gameObject.layer);
            var particleSystem = glow.GetComponent<ParticleSystem>();
            if (null != particleSystem)
            {
                particleSystem.Play();

                // The tint applies only to RarityTinted glows. The overload without a tint passes
                // Color.white.
                if (effect == CardViewGlowEffects.RarityTinted)
                {
                    var tinter = glow.GetComponent<ParticleTinter>();
                    if (null != tinter)
                    {
                        tinter.TintColor = colorTint;
                    }
                }
            }
        }
    }

    public static void EnableGlowEffect(this ICardView card, CardViewGlowEffects effect)
    {
        EnableGlowEffectInternal(card, effect, Color.white);
    }

    public static void EnableGlowEffect(this ICardView card, CardViewGlowEffects effect, Color colorTint)
    {
        EnableGlowEffectInternal(card, effect, colorTint);
    }

    public static void EnableSheen(this ICardView card, bool enabled = true)
    {
        // Includes inactive children, so sheens that were switched off earlier can be turned back
        // on.
        Sheen[] sheens = card.transform.gameObject.GetComponentsInChildren<Sheen>(true);

        foreach( Sheen sheen in sheens)
        {
            sheen.gameObject.SetActive(enabled);
        }
    }

    public static Vector3 GetEulerForFacing(CardFacing facing)
    {
        return facing == CardFacing.Up ? Vector3.zero : new Vector3(0f, 0f, 180f);
    }
}
