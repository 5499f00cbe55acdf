// Stand-in for the ads and analytics SDK: no ad network here. Each call prints itself; no ad is
// ever shown or available.
using System.Collections.Generic;
using UnityEngine;

public enum AnalyticsNetwork
{
	ForAnalytics,
}

public class AdsManager
{
	public static AdsManager Instance = new AdsManager();

	public void CancelAllAds()
	{
		Debug.Log("AdsManager: CancelAllAds");
	}

	public void TrackEvent(string eventName, Dictionary<string, string> parameters, AnalyticsNetwork network)
	{
		Debug.Log("AdsManager: TrackEvent " + eventName
			+ (parameters == null ? "" : " " + string.Join(", ", parameters)));
	}

	public bool StartAdAtPlace(string place)
	{
		Debug.Log("AdsManager: StartAdAtPlace " + place + ": no ad");
		return false;
	}

	public void ShowBanner()
	{
		Debug.Log("AdsManager: ShowBanner: no ad");
	}

	public bool IsRewardedAdAvailable(string place)
	{
		return false;
	}
}
