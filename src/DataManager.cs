/*
 * Keeps the player's progress in PlayerPrefs through properties that read or write the store on
 * every access, with nothing cached between calls. Setting currentLevel, currentScore or
 * playsCount also raises the suggest flags, using thresholds read from RSettings. Ammo, bonus ammo
 * and bonus cost come from fixed tables indexed by slot 0 to 3. Purchases go through Purchaser,
 * and OnStoreProcessing is raised with true before each purchase and with false when its callback
 * runs.
 */
using UnityEngine;

/// <summary>
/// The player's data, kept in PlayerPrefs as it changes, and the rules that turn the offers on.
/// </summary>
public class DataManager : MonoBehaviour
{
	public static event System.Action<bool> OnStoreProcessing;

	/// <summary>
	/// Set in Awake; the other classes reach the data only through this field.
	/// </summary>
	public static DataManager Instance = null;

	// Product 4 removes the ads; the shop's other products are the store's.
	public const int RemoveAdsProduct = 4;
	public const int SubscriptionProduct = 5;

	// Ammo slots: pistol, ball, shuriken, bomb.
	private static readonly int[] _bullets = { 0, 5, 3, 2 };
	/// <summary>
	/// Indexed by the same slots as _bullets, as is the cost table below.
	/// </summary>
	private static readonly int[] _bonusBullets = { 18, 3, 2, 2 };
	private static readonly int[] _bonusBulletsCost = { 20, 10, 15, 20 };

	[SerializeField]
	private ColorScheme[] _colorSchemes = null;

	[HideInInspector]
	public ColorScheme activeColorScheme = null;
	[HideInInspector]
	public int activeLevel = 0;
	[HideInInspector]
	public bool playPressed = false;
	[HideInInspector]
	public bool suggestRateUs = false;
	[HideInInspector]
	public bool suggestVideoChest = false;
	[HideInInspector]
	public bool suggestRemoveAds = false;

	private void Awake()
	{
		Instance = this;
		// Increments on every Awake, so it counts the starts of the game.
		runsCount++;
		// The schemes must be set before Awake, and an empty array makes the modulo in
		// UpdateActiveColorScheme throw.
		UpdateActiveColorScheme();
	}

	public int runsCount
	{
		get
		{
			return PlayerPrefs.GetInt("runsCount");
		}
		set
		{
			PlayerPrefs.SetInt("runsCount", value);
		}
	}

	public int currentLevel
	{
		get
		{
			return PlayerPrefs.GetInt("currentLevel");
		}
		set
		{
			PlayerPrefs.SetInt("currentLevel", value);
			// The bait chest is offered once, on reaching its level.
			if (value == RSettings.GetInt("dm.BaitChestLevel"))
			{
				suggestBaitChest = true;
			}
		}
	}

	public int currentScore
	{
		get
		{
			return PlayerPrefs.GetInt("currentScore");
		}
		set
		{
			PlayerPrefs.SetInt("currentScore", value);
			// Rate us is asked once, after some passed levels.
			if (value == RSettings.GetInt("dm.RateUsLevels") && !rateUsActivated)
			{
				suggestRateUs = true;
			}
		}
	}

	public int playsCount
	{
		get
		{
			return PlayerPrefs.GetInt("playsCount");
		}
		set
		{
			PlayerPrefs.SetInt("playsCount", value);
			// While ads show, the remove-ads and video chest offers come back every some plays.
			if (!popupAdsDisabled)
			{
				// Every multiple triggers: with a setting of 5, plays 5, 10 and 15 each raise the
				// flag.
				if (value % RSettings.GetInt("dm.RemoveAdsPlays") == 0)
				{
					suggestRemoveAds = true;
				}
				if (value % RSettings.GetInt("dm.VideoChestPlays") == 0)
				{
					suggestVideoChest = true;
				}
			}
		}
	}

	public int gemsCount
	{
		get
		{
			// Until a count is stored, the starting gems from RSettings are returned.
			return PlayerPrefs.GetInt("gemsCount", RSettings.GetInt("dm.StartGems"));
		}
	}

	public void IncreaseGemsCountBy(int value, bool playEffect)
	{
		// Works as a read, add and write, so a negative value spends gems.
		PlayerPrefs.SetInt("gemsCount", gemsCount + value);
		if (playEffect)
		{
			GameController.Instance.PlayGameEffect(GameEffect.GemAdded);
		}
	}

	public int triesBeforeSkip
	{
		get
		{
			return PlayerPrefs.GetInt("triesBeforeSkip");
		}
		set
		{
			PlayerPrefs.SetInt("triesBeforeSkip", value);
		}
	}

	public bool rateUsActivated
	{
		get
		{
			return PlayerPrefs.GetInt("rateUsActivated") == 1;
		}
		set
		{
			PlayerPrefs.SetInt("rateUsActivated", value ? 1 : 0);
		}
	}

	public bool suggestBaitChest
	{
		get
		{
			return PlayerPrefs.GetInt("suggestBaitChest") == 1;
		}
		set
		{
			PlayerPrefs.SetInt("suggestBaitChest", value ? 1 : 0);
		}
	}

	public bool vibroOn
	{
		get
		{
			return PlayerPrefs.GetInt("vibroOn", 1) == 1;
		}
	}

	public bool GemCollected(string id)
	{
		// Any stored value counts as collected, because only the key's presence is checked.
		return PlayerPrefs.HasKey("gem " + id);
	}

	public void CollectGem(string id)
	{
		PlayerPrefs.SetInt("gem " + id, 1);
	}

	public int Bullets(int slot)
	{
		return _bullets[slot];
	}

	public int BonusBullets(int slot)
	{
		return _bonusBullets[slot];
	}

	public int BonusBulletsCost(int slot)
	{
		return _bonusBulletsCost[slot];
	}

	public bool bonusPistolsAvailable
	{
		get
		{
			// With the fixed table, slot 0 holds 18, so this is always true.
			return BonusBullets(0) > 0;
		}
	}

	public void UpdateActiveColorScheme()
	{
		// For example, level 3 with two schemes picks scheme 1.
		activeColorScheme = _colorSchemes[currentLevel % _colorSchemes.Length];
	}

	#region Store
	public bool subscriptionActive
	{
		get
		{
			return PlayerPrefs.GetInt("subscriptionActive") == 1;
		}
	}

	public bool popupAdsDisabled
	{
		get
		{
			return PlayerPrefs.GetInt("adsRemoved") == 1 || subscriptionActive;
		}
	}

	private static int today
	{
		get
		{
			// Counts whole days since DateTime's epoch in local time.
			return (int)(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerDay);
		}
	}

	// Whole days of the subscription not yet rewarded; the day it starts counts.
	public int rewardedDays
	{
		get
		{
			// A subscription bought today sets rewardedDay to today - 1, so it shows 1 day, and 2
			// the next day if none has been collected.
			return subscriptionActive ? today - PlayerPrefs.GetInt("rewardedDay") : 0;
		}
	}

	public void CollectReward(int days)
	{
		// Collecting n days moves rewardedDay forward by n, which lowers rewardedDays by n.
		PlayerPrefs.SetInt("rewardedDay", PlayerPrefs.GetInt("rewardedDay") + days);
	}

	public void SetBannerActive(bool active)
	{
		if (active)
		{
			AdsManager.Instance.ShowBanner();
		}
		else
		{
			AdsManager.Instance.CancelAllAds();
		}
	}

	public void PurchaseProduct(int index)
	{
		if (OnStoreProcessing != null)
		{
			OnStoreProcessing(true);
		}
		// The callback raises OnStoreProcessing(false) whether or not the purchase was paid.
		Purchaser.Instance.BuyProduct(index, (bool paid) =>
		{
			if (paid && index == RemoveAdsProduct)
			{
				PlayerPrefs.SetInt("adsRemoved", 1);
				SetBannerActive(false);
			}
			if (paid && index == SubscriptionProduct)
			{
				PlayerPrefs.SetInt("subscriptionActive", 1);
				// Setting yesterday's day number makes the purchase day count as one day to
				// reward.
				PlayerPrefs.SetInt("rewardedDay", today - 1);
				SetBannerActive(false);
			}
			if (OnStoreProcessing != null)
			{
				OnStoreProcessing(false);
			}
		});
	}
	#endregion
}
