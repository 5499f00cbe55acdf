/*
 * Collecting adds rewardValue gems and closes the popup.
 */
using UnityEngine;

public class PopupRewardController : PopupController
{
	[HideInInspector]
	public int rewardValue;

	public void BtnCollectPressed()
	{
		DataManager.Instance.IncreaseGemsCountBy(rewardValue, true);
		Close();
	}
}
