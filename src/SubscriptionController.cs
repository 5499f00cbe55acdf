using UnityEngine;

public class SubscriptionController : PopupController
{
	[HideInInspector]
	public bool isOneButtonOffer = false;

	private void OnEnable()
	{
		DataManager.OnStoreProcessing += OnStoreProcessing;
	}

	private void OnDisable()
	{
		DataManager.OnStoreProcessing -= OnStoreProcessing;
	}

	public void BtnSubscribePressed()
	{
		DataManager.Instance.PurchaseProduct(DataManager.SubscriptionProduct);
	}

	// Once the store has answered paid, the popup closes and the first day's gems are offered.
	private void OnStoreProcessing(bool processing)
	{
		if (!processing && DataManager.Instance.subscriptionActive)
		{
			Close();
			GameController.Instance.ProcessRewardGems();
		}
	}
}
