/*
 * Extension methods tie player cards and decks to Team records from DataCache, matched by
 * comparing Team.Abbreviation with the TeamId string.
 */
using System;
using System.Linq;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.NBAEngine.Models;

public static class ModelExtensions {
    public static Team GetTeam(this PlayerCard playerCard) {
        var teams = DataCache.Find<Team>().ToArray();
        return teams.FirstOrDefault(x => x.Abbreviation == playerCard.TeamId);
    }
 
    public static Team RandomizeTeam(this PlayerCardDeck playerCardDeck) {
        var teams = DataCache.Find<Team>().ToArray();
        var rng = new Random();
        // The upper bound of Next is exclusive, so every index from 0 to Length-1 can be chosen,
        // and an empty team list leaves no valid index.
        var randomTeam = teams[rng.Next(0, teams.Length)];
        playerCardDeck.TeamId = randomTeam.Abbreviation;
        return randomTeam;
    }
}
