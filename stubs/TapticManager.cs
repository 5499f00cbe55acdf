// Stand-in for the haptics plug-in: no device here; each impact prints itself.
using UnityEngine;

public enum TapticImpact
{
	Light,
	Heavy,
}

public static class TapticManager
{
	public static bool IsSupport()
	{
		return true;
	}

	public static void Impact(TapticImpact impact)
	{
		Debug.Log("TapticManager: " + impact);
	}
}
