/*
 * Paying gemsCost adds bulletsCount plain bullets and closes the popup; without enough gems
 * nothing happens.
 */
using UnityEngine;

public class PopupTryGunController : PopupController
{
	[HideInInspector]
	public int gemsCost;
	[HideInInspector]
	public int bulletsCount;

	public void BtnBuyPressed()
	{
		if (Pay(gemsCost))
		{
			GameController.Instance.AddExtraBullets(BulletType.Bullet, bulletsCount);
			Close();
		}
	}
}
