using System.Collections.Generic;

/// <summary>
/// The game's tunable numbers. The shipped game reads them from a remote config; these are its
/// defaults.
/// </summary>
public static class RSettings
{
	private static readonly Dictionary<string, int> _defaults = new Dictionary<string, int>
	{
		{ "dm.SubscriptionDelayA", 3 },
		{ "dm.FreeGemsCount", 25 },
		{ "dm.PassLevelsReward", 50 },
		{ "dm.FailsToSkipLevel", 3 },
		{ "dm.SubscriptionGems", 10 },
		{ "dm.SkipLevelCost", 30 },
		{ "dm.StartGems", 40 },
		{ "dm.TryGunCost", 20 },
		{ "dm.RateUsLevels", 5 },
		{ "dm.BaitChestLevel", 3 },
		{ "dm.RemoveAdsPlays", 6 },
		{ "dm.VideoChestPlays", 4 },
	};

	public static int GetInt(string key)
	{
		return _defaults[key];
	}
}
