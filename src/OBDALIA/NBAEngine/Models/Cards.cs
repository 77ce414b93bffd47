using OBDALIA.CCGEngine.Models;
using OBDALIA.Utils;

namespace OBDALIA.NBAEngine.Models
{
    public interface ICardData
    {
        string Name { get; }
        int Cost { get; }
        string Description { get; }
        int Rarity { get; }
        string SetId { get; }
        string Media { get; }
    }

    /// <summary>
    /// Offense and Defense are the numbers of shot and block attempts; the ranges are fractions of
    /// the meter.
    /// </summary>
    public interface IPlayerCardData : ICardData
    {
        string DisplayName { get; }
        string TeamId { get; }
        Position Position { get; }
        int Offense { get; }
        int Defense { get; }
        float TwoPointRange { get; }
        float ThreePointRange { get; }
        float DefenseRange { get; }
    }

    public interface IActionCardData : ICardData
    {
        PlayType PlayType { get; }
        string Effect { get; }
    }

    public abstract class Card : DataModel
    {
        public string Name { get; set; }
        public int Cost { get; set; }
        public string Description { get; set; }
        public int Rarity { get; set; }
        public string SetId { get; set; }
        public string Media { get; set; }
    }

    public class PlayerCard : Card, IPlayerCardData
    {
        public string DisplayName { get; set; }
        public string TeamId { get; set; }
        public Position Position { get; set; }
        public int Offense { get; set; }
        public int Defense { get; set; }
        public float TwoPointRange { get; set; }
        public float ThreePointRange { get; set; }
        public float DefenseRange { get; set; }
    }

    /// <summary>
    /// Effect names the visual effect prefab; the abilities (by id) are what the card does.
    /// </summary>
    public class ActionCard : Card, IActionCardData
    {
        public PlayType PlayType { get; set; }
        public string Effect { get; set; }
        public string[] AbilityIds { get; set; }
    }

    public class Team : DataModel
    {
        public string Abbreviation { get; set; }
        public string City { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public Color[] Colors { get; set; }
    }

    /// <summary>
    /// One effect of an action card: BUFF adds Amount to a stat of the target players until the
    /// quarter ends, SHOTCLOCK adds Amount seconds to the card phase's clock, SCORE adds Amount
    /// points to the player's score.
    /// </summary>
    public class Ability : DataModel
    {
        public AbilityType Type { get; set; }
        public BuffType Stat { get; set; }
        public AbilityTarget Target { get; set; }
        public int Amount { get; set; }
    }

    public abstract class BaseCardService
    {
        public abstract TCardInheritor GetCard<TCardInheritor>(string cardId) where TCardInheritor : Card;
        public abstract Ability GetAbility(string id);
    }

    /// <summary>
    /// AI difficulty levels (GameEngineDirectives.AiDifficulty).
    /// </summary>
    public static class DifficultySettings
    {
        public const int Easy = 1;
        public const int Medium = 2;
        public const int Hard = 3;
    }
}
