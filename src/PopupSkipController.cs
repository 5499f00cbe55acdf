/*
 * Paying gemsCost closes the popup, then skips the level.
 */
using UnityEngine;

public class PopupSkipController : PopupController
{
	[HideInInspector]
	public int gemsCost;

	public void BtnSkipPressed()
	{
		if (Pay(gemsCost))
		{
			Close();
			GameController.Instance.SkipLevel();
		}
	}
}
