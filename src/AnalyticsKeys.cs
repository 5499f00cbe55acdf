/*
 * Holds analytics event names and a parameter key, plus a helper that wraps a single key and value
 * in a new dictionary.
 */
using System.Collections.Generic;

public static class AnalyticsKeys
{
	public const string ammo_used = "ammo_used_";
	public const string level_started = "level_started";
	public const string level_finished = "level_finished";
	public const string level_failed = "level_failed";
	public const string shop_opened = "shop_opened";
	public const string parameter_key_level_id = "level_id";

	public static Dictionary<string, string> Parameters(string key, string value)
	{
		return new Dictionary<string, string> { { key, value } };
	}
}
