/*
 * Controls a player card instance in play. Dragging is switched off, and the view it creates gets
 * an FxManager component. Stat buff effects are turned into added or removed buff effects on that
 * view. AddEffect returns the FxManager's yield instruction so callers can wait on it, or null for
 * any effect it does not handle.
 */
using DG.Tweening;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Events.Abilities;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;



public class RPlayerCardInstanceUIController : PlayerCardBaseUIController<RPlayerCardInstance> {
	private FxManager _fxManager;

	public YieldInstruction AddEffect(AbilityEffect effect)
	{
		YieldInstruction retVal = null;
		if(effect is BuffEffect)
		{
			if(effect is BuffAdded)
			{
				BuffAdded buff = effect as BuffAdded;
				if(buff.Type == BuffType.OFFENSIVE_STAT)
					retVal = _fxManager.AddEffect<OffensiveStatBuffFx, PlayerCardDiamondView>(View as PlayerCardDiamondView);
				else if(buff.Type == BuffType.DEFENSIVE_STAT)
					retVal = _fxManager.AddEffect<DefensiveStatBuffFx, PlayerCardDiamondView>(View as PlayerCardDiamondView);
			}
			else if(effect is BuffRemoved)
			{
				// Rebind runs for every removed buff, including types that get no effect change
				// below.
				Rebind();
				BuffRemoved buff = effect as BuffRemoved;
				if(buff.Type == BuffType.OFFENSIVE_STAT)
					retVal = _fxManager.RemoveEffect<OffensiveStatBuffFx>();
				else if(buff.Type == BuffType.DEFENSIVE_STAT)
					retVal = _fxManager.RemoveEffect<DefensiveStatBuffFx>();
			}
		}
		return retVal;
	}

	public bool IsOffense()
	{
		// Offense means the state handler reports this card's player as the matchup selector;
		// every other case counts as defense.
		return StateHandler.Instance.IsPlayerMatchupSelector(CardData.Player);
	}

	public bool IsDefense()
	{
		return !IsOffense();
	}

	protected override void ConfigureEventHandler(EventHandler handler)
	{
		handler.DragEnabled = false;
	}


	protected override PlayerCardView CreateView(RPlayerCardInstance cardData, CardViewType viewType)
	{
		PlayerCardView view = base.CreateView(cardData, viewType);
		// AddEffect uses this FxManager, so it works only after CreateView has run.
		_fxManager = view.gameObject.AddComponent<FxManager>();

		return view;
	}
}
