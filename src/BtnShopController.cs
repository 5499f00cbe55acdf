/*
 * A shop button that logs the gem count only when it changes, and that opens the shop popup on
 * press unless it is disabled.
 */
using UnityEngine;

public class BtnShopController : MonoBehaviour
{
	[HideInInspector]
	public bool disabled = false;
	/// <summary>
	/// Starting at -1 makes the first update log, even one with 0 gems.
	/// </summary>
	private int _gemsValue = -1;

	public void UpdateGemsValue(int count)
	{
		if (count != _gemsValue)
		{
			_gemsValue = count;
			Debug.Log("Shop button: " + count + " gems");
		}
	}

	public void BtnShopPressed()
	{
		if (!disabled)
		{
			GameController.Instance.ShowPopupShop();
		}
	}
}
