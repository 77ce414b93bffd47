/*
 * Builds the Resources path of the action card view prefab for a view type: type X maps to
 * Prefabs/Card/ActionCardXView.
 */
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.NBAEngine.Services;
using UnityEngine;

public class ActionCardBaseUIController<TCardData> : CardUIController<TCardData, ActionCardView, IActionCardData> where TCardData : IActionCardData
{
    protected override string GetPrefabPath(CardViewType type)
    {
        return string.Format("Prefabs/Card/ActionCard{0}View", type);
    }
}
