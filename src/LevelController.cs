/*
 * Switches a share of its child lamps on and then marks itself ready; from then on, each broken
 * lamp sends the broken and lit shares through two static events, and breaking every lamp passes
 * the level. It listens only while enabled, and because LampController's event is static it hears
 * breaks from any level, while the shares count only its own lamps.
 */
using UnityEngine;
using ELBELIA;

/// <summary>
/// A level, or the logo, pass and lose lamps: switches its lamps on and follows them breaking.
/// </summary>
public class LevelController : MonoBehaviour
{
	public static event System.Action<float, bool> OnEnergyPercentChanged;
	public static event System.Action<float, bool> OnLightingPercentChanged;

	[HideInInspector]
	public bool ready = false;
	private LampController[] _lamps = null;

	private void Awake()
	{
		_lamps = GetComponentsInChildren<LampController>();
	}

	private void OnEnable()
	{
		LampController.OnLampStateChanged += OnLampStateChanged;
	}

	private void OnDisable()
	{
		LampController.OnLampStateChanged -= OnLampStateChanged;
	}

	// Switches that share of the lamps on, one after another when animated, then is ready.
	public void SwithOnLamps(float percent, bool animated)
	{
		// The lamps come from the start of the array: a percent of 0.6 with 5 lamps switches on
		// lamps 0, 1 and 2.
		int count = Mathf.RoundToInt(percent * _lamps.Length);
		Animator2D animator = GetComponent<Animator2D>().StartAnimation(false);
		for (int i = 0; i < count; i++)
		{
			LampController lamp = _lamps[i];
			if (animated)
			{
				// The chained delays space the lamps 0.1 s apart, and readiness follows the last
				// lamp.
				animator.Delay(0.1f).PerformAction(() => SwitchOn(lamp, true));
			}
			else
			{
				SwitchOn(lamp, false);
			}
		}
		if (animated)
		{
			animator.PerformAction(() => SetReady(true));
		}
		else
		{
			// Without animation the level is ready at once, and it reports zero energy unanimated.
			SetReady(false);
		}
	}

	private void SwitchOn(LampController lamp, bool animated)
	{
		lamp.SwitchOn();
		if (animated)
		{
			GameController.Instance.PlayGameEffect(GameEffect.LampBlink);
		}
		if (OnLightingPercentChanged != null)
		{
			OnLightingPercentChanged(Share(LampController.LampState.On), animated);
		}
	}

	private void SetReady(bool animated)
	{
		ready = true;
		if (OnEnergyPercentChanged != null)
		{
			OnEnergyPercentChanged(0f, animated);
		}
	}

	private float Share(LampController.LampState state)
	{
		int count = 0;
		foreach (LampController lamp in _lamps)
		{
			if (lamp.state == state)
			{
				count++;
			}
		}
		// With no lamps, this is 0f / 0, which is NaN.
		return (float)count / _lamps.Length;
	}

	private void OnLampStateChanged(LampController.LampState state)
	{
		// Breaks that happen before the level is ready are ignored.
		if (!ready || state != LampController.LampState.Broken)
		{
			return;
		}
		float broken = Share(LampController.LampState.Broken);
		if (OnEnergyPercentChanged != null)
		{
			OnEnergyPercentChanged(broken, true);
		}
		if (OnLightingPercentChanged != null)
		{
			OnLightingPercentChanged(Share(LampController.LampState.On), true);
		}
		// The level passes only when every one of its lamps is broken.
		if (broken >= 1f)
		{
			GameController.Instance.PassLevel();
		}
	}
}
