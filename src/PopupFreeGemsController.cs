using UnityEngine;

public class PopupFreeGemsController : PopupController
{
	[HideInInspector]
	public int rewardValue;

	// The bait chest pays at once; the video chest pays once its rewarded ad has started.
	public void BtnOpenPressed()
	{
		if (DataManager.Instance.suggestBaitChest || AdsManager.Instance.StartAdAtPlace("p_open_chest"))
		{
			DataManager.Instance.suggestBaitChest = false;
			DataManager.Instance.IncreaseGemsCountBy(rewardValue, true);
			Close();
		}
	}
}
