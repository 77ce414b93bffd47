using OBDALIA.ObjectRegistry;

/// <summary>
/// Useful extension methods for working with stats
/// </summary>
public static class StatExtensions {
	/// <summary>
	/// The receiver is not used; every source reports to the same registered router.
	/// </summary>
	public static void IncrementStat( this IStatSource obj, string stat, int amount = 1 ) {
		Registry.Find<StatRouter>().Increment( stat, amount );
	}
}
