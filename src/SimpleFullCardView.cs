/*
 * Full-card view that closes on any click and takes its click-blocker alpha from the input. It
 * answers true to the Android back-button check.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleFullCardView : BaseFullCardView<SimpleFullCardViewInput, bool>
{
	public override void Configure(SimpleFullCardViewInput data)
	{
		base.Configure(data);
		ClickAnywhereToClose = true;
		_clickBlockerAlphaOverride = data.AlphaOverride;
	}

	protected override bool DoesAndroidBackButtonForceClose()
	{
		return true;
	}
}
