/*
 * Paying gemsCost adds bulletsCount extra bullets of bulletType and closes the popup; without
 * enough gems nothing happens.
 */
using UnityEngine;

public class PopupContinueController : PopupController
{
	[HideInInspector]
	public BulletType bulletType;
	[HideInInspector]
	public int bulletsCount;
	[HideInInspector]
	public int gemsCost;

	public void BtnBuyPressed()
	{
		if (Pay(gemsCost))
		{
			GameController.Instance.AddExtraBullets(bulletType, bulletsCount);
			Close();
		}
	}
}
