/*
 * Tracks each ammo slot's count and, on a button press, makes that slot active and plays its
 * choice sound when its value is nonzero (-1 means unlimited). Pressing the empty pistol slot
 * instead offers the try-gun popup at the cost set in RSettings.
 */
using UnityEngine;

/// <summary>
/// The ammo buttons of the game menu: slots pistol, ball, shuriken and bomb.
/// </summary>
public class GameHudController : MonoBehaviour
{
	/// <summary>
	/// The order of these effects matches slots 0 to 3.
	/// </summary>
	private static readonly GameEffect[] _choiceEffects =
	{
		GameEffect.PistolsChoice,
		GameEffect.BallChoice,
		GameEffect.ShurikenChoice,
		GameEffect.BombChoice,
	};

	private int[] _values = null;

	private void Awake()
	{
		_values = new int[4];
	}

	// -1 shows unlimited.
	public void UpdateBulletValue(int slot, int value, bool animated)
	{
		_values[slot] = value;
		if (animated)
		{
			Debug.Log("Ammo " + slot + ": " + (value < 0 ? "unlimited" : value.ToString()));
		}
	}

	public void ActivateButtonBullet(int slot)
	{
		Debug.Log("Ammo button " + slot + " active");
	}

	public void BtnBulletPressed(int slot)
	{
		if (_values[slot] != 0)
		{
			ActivateButtonBullet(slot);
			GameController.Instance.activeBulletIndex = slot;
			GameController.Instance.PlayGameEffect(_choiceEffects[slot]);
		}
		else if (slot == 0)
		{
			GameController.Instance.ShowPopupTryGun(RSettings.GetInt("dm.TryGunCost"));
		}
	}
}
