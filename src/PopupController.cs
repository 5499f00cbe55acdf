using UnityEngine;

/// <summary>
/// On each popup's root. Escape closes the top popup unless the loading screen shows.
/// </summary>
public class PopupController : MonoBehaviour
{
	[HideInInspector]
	public System.Action closeCallback = null;

	public void Close()
	{
		GameController.Instance.PopupWillClose();
		Destroy(gameObject);
		if (closeCallback != null)
		{
			closeCallback();
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)
			&& GameController.Instance.isTopPopup(gameObject)
			&& !GameController.Instance.loadingScreenVisible)
		{
			Close();
		}
	}

	// Pays cost from the gems when they suffice.
	protected bool Pay(int cost)
	{
		if (DataManager.Instance.gemsCount < cost)
		{
			return false;
		}
		DataManager.Instance.IncreaseGemsCountBy(-cost, false);
		return true;
	}
}
