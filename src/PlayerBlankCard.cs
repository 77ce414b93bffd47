/*
 * Marker PlayerCard subtype; page slots given one show no card view.
 */
using UnityEngine;
using CCGKit;
using CCGKit.NBAEngine;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;

public class PlayerBlankCard : PlayerCard {

}
