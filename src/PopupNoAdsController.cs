/*
 * Starts the remove-ads purchase and follows the store, closing once processing ends with ads
 * disabled.
 */
using UnityEngine;

public class PopupNoAdsController : PopupController
{
	private void OnEnable()
	{
		DataManager.OnStoreProcessing += OnStoreProcessing;
	}

	private void OnDisable()
	{
		DataManager.OnStoreProcessing -= OnStoreProcessing;
	}

	public void BtnBuyPressed()
	{
		DataManager.Instance.PurchaseProduct(DataManager.RemoveAdsProduct);
	}

	// Closes once the store has answered paid.
	private void OnStoreProcessing(bool processing)
	{
		if (!processing && DataManager.Instance.popupAdsDisabled)
		{
			Close();
		}
	}
}
