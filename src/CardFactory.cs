/*
 * Creates card UI controllers through a lazily created shared instance. Each typed overload picks
 * the controller class matching its card data and hands off to one of two generic builders. Those
 * builders construct the controller, bind the data with the requested view type, and then place
 * the bound view under a parent at a local position. Player cards also get their facing applied.
 * The list helpers build one controller per item with no parent and the default position.
 */
using System;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;

public class CardFactory
{
    private static CardFactory _instance;
    /// <summary>
    /// Created on first access and reused after that.
    /// </summary>
    public static CardFactory Instance
    {
        get
        {
            if (_instance == null)
                _instance = new CardFactory();

            return _instance;
        }
    }


    #region Template Factory Methods

    public TCardController CreatePlayerCard<TCardController, TCardData>(TCardData cardData, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
        where TCardController : PlayerCardBaseUIController<TCardData>, new()
        where TCardData : IPlayerCardData
    {
        // Bind runs before the view is touched, since the facing and transform steps below read
        // controller.View.
        TCardController controller = new TCardController();
        controller.Bind(cardData, type);
        ViewDynamics.SetFacing(controller.View, facing);

        Transform transform = controller.View.transform;
        // A null parent leaves the view at the scene root; localPosition is set after parenting so
        // it is relative to the new parent.
        transform.SetParent(parent);
        transform.localPosition = localPos;

        return controller;
    }

    public TCardController CreateActionCard<TCardController, TCardData>(TCardData cardData, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
        where TCardController: ActionCardBaseUIController<TCardData>, new()
        where TCardData : IActionCardData
    {
        TCardController controller = new TCardController();
        // Same sequence as the player builder, except that no facing is applied here.
        controller.Bind(cardData, type);

        Transform transform = controller.View.transform;
        transform.SetParent(parent);
        transform.localPosition = localPos;

        return controller;
    }
    #endregion

    #region Player Card

    public PlayerCardUIController CreatePlayerCard(PlayerCard card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        // Each overload only fixes the controller and data types passed to the generic builder.
        return CreatePlayerCard<PlayerCardUIController, PlayerCard>(card, type, parent, localPos, facing);
    }

    public PlayerCardInstanceUIController CreatePlayerCard(PlayerCardInstance card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        return CreatePlayerCard<PlayerCardInstanceUIController, PlayerCardInstance>(card, type, parent, localPos, facing);
    }

    public RPlayerCardInstanceUIController CreatePlayerCard(RPlayerCardInstance card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        return CreatePlayerCard<RPlayerCardInstanceUIController, RPlayerCardInstance>(card, type, parent, localPos, facing);
    }

    #endregion

    #region Action Card

    public ActionCardUIController CreateActionCard(ActionCard card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        return CreateActionCard<ActionCardUIController, ActionCard>(card, type, parent, localPos, facing);
    }

    public ActionCardInstanceUIController CreateActionCard(ActionCardInstance card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        return CreateActionCard<ActionCardInstanceUIController, ActionCardInstance>(card, type, parent, localPos, facing);
    }

    public RActionCardInstanceUIController CreateActionCard(RActionCardInstance card, CardViewType type, Transform parent = null, Vector3 localPos = default(Vector3), ViewDynamics.CardFacing facing = ViewDynamics.CardFacing.Up)
    {
        return CreateActionCard<RActionCardInstanceUIController, RActionCardInstance>(card, type, parent, localPos, facing);
    }
    #endregion

    #region List Helpers

    public List<PlayerCardInstanceUIController> CreatePlayerInstanceControllers(List<PlayerCardInstance> cardDataList, CardViewType type)
    {
        List<PlayerCardInstanceUIController> controllers = new List<PlayerCardInstanceUIController>();
        // Controllers are returned in input order; an empty list gives an empty result and a null
        // list throws.
        foreach (var data in cardDataList)
        {
            var controller = CreatePlayerCard(data, type);
            controllers.Add(controller);
        }

        return controllers;
    }

    public List<ActionCardInstanceUIController> CreateActionInstanceControllers(List<ActionCardInstance> cardDataList, CardViewType type)
    {
        List<ActionCardInstanceUIController> controllers = new List<ActionCardInstanceUIController>();
        foreach (var data in cardDataList)
        {
            var controller = CreateActionCard(data, type);
            controllers.Add(controller);
        }

        return controllers;
    }
    #endregion
}
