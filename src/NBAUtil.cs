/*
 * Maps card rarity, play type and action card type to UI colors. Rarity colors come from DataCache
 * RarityColor records keyed by the rarity number plus "_color", while the type colors are fixed in
 * code. Any unmatched value falls back to white.
 */
using OBDALIA.Data;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using UnityEngine;

public class NBAUtil {

    public static Color GetRarityColor(int rarity) {
        // Rarity 2 looks up "2_color"; a missing record gives white instead of null.
        var colorObj = DataCache.Find<RarityColor>(rarity + "_color");
        return colorObj != null ? colorObj.Color : Color.white;
    }

    public static Color GetRarityGlowColor(int rarity) {
        var colorObj = DataCache.Find<RarityColor>(rarity + "_color");
        return colorObj != null ? colorObj.GlowColor : Color.white;
    }

    public static Color GetPlayTypeColor(PlayType type) {
        switch(type) {
            case PlayType.Offense:
                return new Color32(47, 87, 241, 255);
            case PlayType.Defense:
                return new Color32(229, 0, 26, 255);
            case PlayType.Special:
                return new Color32(190, 190, 190, 255);
        }
        return Color.white;
    }

    public static Color GetPlayTypeHighlightColor(PlayType type) {
        switch(type) {
            case PlayType.Offense:
                // An alpha of 115 makes these highlight colors partly transparent, unlike the
                // opaque base colors above.
                return new Color32(0, 120, 255, 115);
            case PlayType.Defense:
                return new Color32(255, 0, 0, 115);
            case PlayType.Special:
                return new Color32(255, 255, 255, 115);
        }
        return Color.white;
    }

    public static Color GetActionTypeColor(ActionCardType type) {
        switch(type) {
            case ActionCardType.Player:
                return new Color32(255, 240, 2, 255);
            case ActionCardType.Alteration:
                return new Color32(151, 175, 199, 255);
        }
        return Color.white;
    }
}
