/*
 * Empty class with no members, so its instances carry no data.
 */
using DG.Tweening;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.Stateful2;
using UnityEngine;
using UnityEngine.UI;

public class MatchSelectionViewInput
{
}
