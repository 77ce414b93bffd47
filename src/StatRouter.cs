using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using TC.StateStack;

/// <summary>
/// An object that accepts stat events and sends them on to anyone listening
/// </summary>
public class StatRouter {
	/// <summary>
	/// Triggered by when someone increments a stat
	/// </summary>
	public event System.Action<Dictionary<string, int>> StatsIncremented;

	/// <summary>
	/// Increments the given stat by the given amount
	/// </summary>
	/// <param name="stat">Stat.</param>
	/// <param name="amount">Amount.</param>
	public void Increment( string stat, int amount = 1 ) {
		// A one-entry dictionary, so listeners get the same shape as a batch increment and only
		// one event fires.
		var statAmounts = new Dictionary<string, int>();
		statAmounts.Add( stat, amount );
		Increment( statAmounts );
	}

	/// <summary>
	/// Increments all the stats in the dictionary by the value associated with the stat
	/// </summary>
	/// <param name="statAmounts">Stat amounts.</param>
	public void Increment( Dictionary<string, int> statAmounts ) {
		// With no listeners subscribed, the increment is dropped without error.
		if ( StatsIncremented != null ) {
			StatsIncremented( statAmounts );
		}
	}
}
