/*
 * Renders one regular-season game as a card: the opponent's abbreviation and logo in the
 * opponent's colours, a "GAME n" title, a half-transparent cover over every game but one, and a W
 * or L letter once the game is complete. As with the playoff card, CreateClone only instantiates
 * the prefab and stores the index and match, and SeasonGameCard.Create then calls Configure.
 */
using System;

using TC.SeasonPacks;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;

using TMPro;

using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Resources = UnityEngine.Resources;
using Sprite = UnityEngine.Sprite;

public class RegularSeasonGameCard : SeasonGameCard
{
    // Prefab Properties:
    protected const string PREFAB_PATH = "Prefabs/DialogUI/Seasons/Misc/RegularSeasonGameCard";
    // Match Game Index
    protected int _gameIndex;
    // Body Members
    protected Season.RegularMatch _match;
    // Components
    public UnityEngine.UI.Image Background;
    public TextMeshProUGUI Title;
    // Opponent
    public UnityEngine.UI.Image OpponentBackground;
    public UnityEngine.UI.Image OpponentLogo;
    public TextMeshProUGUI OpponentAbbreviation;
    // Overlay (Played or Not Played
    public UnityEngine.UI.Image InactiveCover;
    public TextMeshProUGUI WonLossLetter;
    // Winning/Losing
    public Color Green;
    public Color Red;

    // Main Methods:
    protected override void Configure()
    {
        IStaticDataService service = Registry.Find<IStaticDataService>();
        Team opponent = service.FindTeam(_match.Opponent);
        // Titles
        Title.text = "GAME " + _match.ScheduleOrder;
        Title.color = new Color(
            Title.color.r,
            Title.color.g,
            Title.color.b,
            1.0F
        );
        OpponentAbbreviation.text = opponent.Abbreviation.ToUpper();
        // Updating Opponent Colours 
        OBDALIA.Utils.Color primaryColor;
        OBDALIA.Utils.Color secondaryColor;
        try
        {
            // The first colour goes to the abbreviation text and the second to the background.
            // Both are assigned only after both reads succeed, so if either read throws, neither
            // colour changes and the error is logged with the team's full name.
            primaryColor = opponent.Colors[0];
            secondaryColor = opponent.Colors[1];
            OpponentBackground.color = new Color(
                (float)secondaryColor.R / 255.0F,
                (float)secondaryColor.G / 255.0F,
                (float)secondaryColor.B / 255.0F,
                1.0F
            );
            OpponentAbbreviation.color = new Color(
                (float)primaryColor.R / 255.0F,
                (float)primaryColor.G / 255.0F,
                (float)primaryColor.B / 255.0F,
                1.0F
            );
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(
                "The is an issue getting the colours for " +
                opponent.FullName + "\n" +
                e.Message
            );
        }
        // Updating Logo
        Sprite logo = Resources.Load<Sprite>(
            "Textures/Teams/Secondary/" +
            opponent.Abbreviation +
            "_secondary"
        );
        // Resources.Load returns null when no sprite matches the built path.
        OpponentLogo.sprite = logo;
        OpponentLogo.color = new Color(
            OpponentLogo.color.r,
            OpponentLogo.color.g,
            OpponentLogo.color.b,
            1.0F
        );
        // Updating Background Colour
        Background.color = new Color(
            Background.color.r,
            Background.color.g,
            Background.color.b,
            1.0F
        );
        // Undating Overlay
        InactiveCover.color = new Color(
            InactiveCover.color.r,
            InactiveCover.color.g,
            InactiveCover.color.b,
            0.5F
        );
        // The cover is hidden only when ScheduleOrder equals _gameIndex + 1. SeasonContextSlider
        // passes RegularSeasonMatchIndex as the index for every card, so index 4 leaves only the
        // card with ScheduleOrder 5 uncovered.
        InactiveCover.gameObject.SetActive(
            _gameIndex + 1 != _match.ScheduleOrder
        );
        // The letter is hidden first and shown again only for a completed match.
        WonLossLetter.gameObject.SetActive(false);
        if (_match.IsComplete)
        {
            WonLossLetter.gameObject.SetActive(true);
            WonLossLetter.text = !_match.Win ? "L" : "W";
            WonLossLetter.color = !_match.Win ? Red : Green;
        }
    }

    // Main Methods:
    // This is used as a "constructor" since using a constructor initializes members too late
    public static RegularSeasonGameCard CreateClone(int gameIndex, Season.Match match)
    {
        RegularSeasonGameCard clone = ObjMgr
            .InstantiateResource(RegularSeasonGameCard.PREFAB_PATH)
            .GetComponent<RegularSeasonGameCard>();
        // We must set these before configuration
        clone._gameIndex = gameIndex;
        // The cast throws InvalidCastException if the match is not a RegularMatch.
        clone._match = (Season.RegularMatch)match;
        return clone;
    }
}
