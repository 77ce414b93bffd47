/*
 * Builds ready-made GenericPopup messages, each using the deeplink layout, displays them through
 * PopupManager and returns the tracker so callers can wait for the bool result.
 */
using OBDALIA.Renrevel.Platform;
using UnityEngine;

public class GenericPopupReferences
{
	public GenericPopupReferences() { }

	public static ViewTracker<GenericPopupData, bool> ShowIncompletePlaybook()
	{
		GenericPopupData data = new GenericPopupData();
		data.TitleText = "COMPLETE A PLAYBOOK";
		data.MessageText = "Before you can play, build a full Playbook.";
		data.Deeplink = GenericPopup.DeeplinkOption.PLAYBOOK_BUILDER;
		return PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, data);
	}

	public static ViewTracker<GenericPopupData, bool> ShowIncompleteRoster(int missingPlayerCount)
	{
		GenericPopupData data = new GenericPopupData();
		data.TitleText = "INCOMPLETE TEAM";

		// A count of 1 or less uses the singular: 1 gives "add 1 more player", 3 gives "add 3 more
		// players".
		string missingPlayersText = missingPlayerCount <= 1 ? "player" : "players";

		data.MessageText = string.Format("Before you can play, add {0} more {1} to your team.", missingPlayerCount, missingPlayersText);
		data.Deeplink = GenericPopup.DeeplinkOption.TEAM_BUILDER;
		return PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, data);
	}
}
