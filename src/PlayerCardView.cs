using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System.Linq;
using System;
using TMPro;
using TC;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine;


public class PlayerCardView : CardView<IPlayerCardData>
{
    public const string RESOURCE_FOLDER = "Textures/Cards/Player/";

    // Offense of the player
    public TextMeshProUGUI Offense;

    // Defense of the player
    public TextMeshProUGUI Defense;

    // Player position
    public TextMeshProUGUI Position;

    // Short-form player position
    public TextMeshProUGUI PositionAbbr;

    // Team logo
    public Image TeamLogo;

    // Rarity tint gameobject
    public GameObject RarityGlowUI;

    // Rarity glow color
    public ParticleSystem RarityGlow;

    // Rarity glow color
    public ParticleSystem RarityGlowBg;

    // Game object containing new text, badge, etc.
    public GameObject NewTextUI;

    // Fill bar for offense
    public PlayerMeter OffenseMeter;

    // Fill bar for defense
    public PlayerMeter DefenseMeter;

    // Image for info overlay faded
    public Image InfoOverlayFader;

    // Canvas group for info overlay
    public CanvasGroup InfoOverlay;

    // Image for card background texture
    public Renderer Background;

    // Indicate that we have updated the elements for Condensed view if true
    private bool _hasCondensed = false;

    // Override of base class Bind
    public override void Bind(IPlayerCardData cardData, bool skipImage = false)
    {
        // Call base orginal Bind
        base.Bind(cardData, skipImage);

        // Base Bind runs first even for null data; every field access below needs a card, so
        // return here.
        if (cardData == null) return;

        SetValue(Offense, cardData.Offense.ToString());
        SetValue(Defense, cardData.Defense.ToString());

        // The "$0.0m" custom format prints one decimal, so a cost of 12.34 shows as "$12.3m".
        SetValue(Cost, cardData.Cost.ToString("$0.0m"));
        SetValue(Position, cardData.Position.ToString());
        // Substring(0, 1) throws if the position text is empty, so this relies on Position always
        // printing at least one character.
        SetValue(PositionAbbr, cardData.Position.ToString().Substring(0, 1));

        // Set player name with player position and first letter players first name for 
        // CondensedView
        int firstSpace = cardData.Name.IndexOf(' ');
        // With no space in the name, firstSpace is -1, so firstName stays empty and the whole name
        // becomes lastName.
        string firstName = firstSpace >= 0 ? cardData.Name.Substring(0, firstSpace) : string.Empty;
        string lastName = cardData.Name.Substring(firstSpace + 1);

        // If we have a nickname for the player, display it instead of his full name
        string nickName = cardData.DisplayName;
        if (!String.IsNullOrEmpty(nickName))
        {
            if (ViewType == CardViewType.Condensed)
            {
                SetValue(Name, nickName);
            }
            else
            {
                SetValue(Name, string.Format("<b>{0}</b>", nickName));
            }
        }
        else if (ViewType == CardViewType.Condensed)
        {
            // An empty firstName has no first letter to take, so only the last name is shown, as
            // in "Smith" rather than ". Smith".
            SetValue(Name, firstName.Length > 0 ? string.Format("{0}. {1}", firstName.Substring(0, 1), lastName) : lastName);
        } else
        {
            SetValue(Name, string.Format("{0} <b>{1}</b>", firstName, lastName));
        }

        SetValue(Description, string.Empty);

        // Set team logo on the player's card
        if (TeamLogo != null && !string.IsNullOrEmpty(CardData.TeamId))
        {
            TeamImage.AssignTeamLogoToImage(TeamLogo, CardData.TeamId);
        }

        // Disable New text UI at start of bind
        if (NewTextUI != null)
        {
            NewTextUI.SetActive(false);
        }

        // Populate offensive meter bar
        if (OffenseMeter != null)
        {
            OffenseMeter.Load(cardData, PlayType.Offense);
        }

        // Populate defensive meter bar
        if (DefenseMeter != null)
        {
            DefenseMeter.Load(cardData, PlayType.Defense);
        }

        if (Background != null)
        {
            SetBackground(ViewType, CardData.TeamId, CardData.Rarity);
        }
    }

    // Update particle glow effect to make it more vibrant so it turns in more rainbow-like colors
    public void UpdateRarityGlow()
    {
        StartCoroutine(UpdateRarityGlowCo());
    }

    // Update particle glow effect to make it more vibrant so it turns in more rainbow-like colors
    // Must be a coroutine to wait for updated colors then restart particle system
    public IEnumerator UpdateRarityGlowCo()
    {
        if (RarityGlowUI != null)
        {
            // Only rarities above 3 glow; lower rarities and a missing card hide the glow object.
            if (CardData != null && CardData.Rarity > 3)
            {
                // Must wait for fade out backing UI to complete, udpate colors then start
                // particle system from beginning for correct color tansition
                yield return new WaitForSeconds(0.2f);

                Color rarityColor = NBAUtil.GetRarityColor(CardData.Rarity);

                RarityGlowUI.SetActive(true);
                // Each channel moves 1/1.7 of the way toward white, so a red of 0.3 becomes 0.3 +
                // 0.7/1.7, about 0.71. Min keeps a channel from passing 1.
                var lighterColor = new Color(
                    Math.Min(1, rarityColor.r + ((1 - rarityColor.r) / 1.7f)),
                    Math.Min(1, rarityColor.g + ((1 - rarityColor.g) / 1.7f)),
                    Math.Min(1, rarityColor.b + ((1 - rarityColor.b) / 1.7f)));

                RarityGlow.startColor = lighterColor;
                RarityGlowBg.startColor = rarityColor;

                // Set back particle system to false then to true so effect starts over in render
                RarityGlowBg.gameObject.SetActive(false);
                RarityGlowBg.gameObject.SetActive(true);
            }
            else
            {
                RarityGlowUI.SetActive(false);
            }
        }
    }

    public void ShowHideInfoOverlay(bool show)
    {
        // No fade screen configured in editor, exit early
        if (InfoOverlayFader == null || InfoOverlay == null)
        {
            return;
        }

        // Both tweens last 0.5 seconds so the half-transparent white fader and the overlay alpha
        // move together.
        InfoOverlayFader.DOColor(show ? Util.ColorWithAlpha(Color.white, 0.5f) : Util.ColorWithAlpha(Color.white, 0f), 0.5f);
        DOTween.To(() => InfoOverlay.alpha, x => InfoOverlay.alpha = x, show ? 1 : 0, 0.5f);
    }

    /// <summary>
    /// This view always asks for the large size, so MediaPath resolves to the Condensed folder and
    /// the diamond fallback in LoadImage is not reached from here.
    /// </summary>
    protected override ImageSize ImageSize
    {
        get
        {
            return global::ImageSize.LARGE_1024;
        }
    }

    public override string MediaPath
    {
        get
        {
            string folder = string.Empty;

            switch (ImageSize)
            {
                case global::ImageSize.SMALL_256:
                    folder = "Diamond";
                    break;

                case global::ImageSize.MEDIUM_512:
                    folder = "Condensed";
                    break;

                case global::ImageSize.LARGE_1024:
                    folder = "Condensed";
                    break;
            }

            return RESOURCE_FOLDER + folder;
        }
    }

    protected override void LoadImage()
    {
        if (CardImage == null)
        {
            return;
        }

        // Clear the main texture on our placeholder card image
        CardImage.material.mainTexture = null;

        // OnImageLoaded is handed over as a callback for images that arrive later. A texture
        // returned right away is applied now instead.
        Texture texture = AssetBundles.Instance.GetPlayerImage(CardData, ImageSize, OnImageLoaded, CardData.Media);
        if (texture != null)
        {
            // Texture is cached in asset bundles
            OnImageLoaded(texture, CardData.Media);
            return;
        }
        else if (ImageSize == global::ImageSize.SMALL_256) // fallback if not in asset bundles
        {
            // use the diamond fall back
            Debug.Log("Setting to default diamond tex");
            Texture defaultTex = Resources.Load<Texture>(MediaPath + "/" + CardData.Media);
            if (defaultTex != null)
            {
                CardImage.material.mainTexture = defaultTex;
            }
        }

        // Applies when no cached image was returned and no fallback texture was found. A later
        // callback can still replace this logo.
        if (CardImage.material.mainTexture == null)
        {
            // default to team logo
            Debug.Log("Setting to default team tex");
            CardImage.material.mainTexture = GetTeamLogo();
        }
    }

    protected virtual void SetBackground(CardViewType viewType, string teamId, int rarity)
    {
        Background.material = TeamMaterialManager.GetMaterial(viewType, teamId, rarity);
    }

    private Texture GetTeamLogo()
    {
        string imageSize;
        if (ImageSize == global::ImageSize.SMALL_256) // only small
        {
            imageSize = "Diamond";
        }
        else // else grab condensed anyway since these images are monochromatic and can be manipulated with the shader
        {
            imageSize = "Condensed";
        }

        if (CardData != null)
        {
            // Team logo textures live under a "temp_" prefix with the team id in lower case,
            // inside the size folder.
            string path = RESOURCE_FOLDER + imageSize + "/temp_" + CardData.TeamId.ToLower();
            return Resources.Load<Texture>(path);
        }
        else
        {
            return null;
        }
    }

    protected virtual void OnImageLoaded(Texture texture, object mediaId)
    {
        // The callback can arrive after the view has been destroyed, so check that the object and
        // the image still exist.
        if (this != null && this.gameObject != null && CardImage != null)
        {
            // This is to prevent a really odd issue, where we load a player's image, then go back
            // to team and the image for a new batch of players is destroyed.
            if (CardData != null && (object)CardData.Media == mediaId)
            {
                CardImage.material.mainTexture = texture;
            }
        }
    }

    // Is the info overlay active and seen on user's card
    public bool OverlayActive
    {
        // This is true only once the fade-in tween has fully reached 1, not while it is still
        // running.
        get { return InfoOverlay.alpha == 1; }
    }
}
