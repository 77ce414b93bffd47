/*
 * Marker PlayerCard subtype; pages give it the logo slot prefab and no card view.
 */
using UnityEngine;
using CCGKit;
using CCGKit.NBAEngine;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;

public class PlayerLogoCard : PlayerCard {

}
