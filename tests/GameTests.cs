/*
 * Drives the game through the Play helper and checks it end to end with xUnit. Each test starts
 * from a fresh save with Play.Start, sends pointer, key, button and wait commands through
 * Play.Run, then checks the text from Play.Show, the captured console output, or private fields
 * read by reflection. Play.output, PlayerPrefs and Scene.controller are static and shared by every
 * test, so parallel runs are disabled for the assembly. Costs and thresholds come from RSettings,
 * and the gem checks assume a fresh save holds 40 gems.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	[Fact]
	public void LaunchOpensLogoMenuOrSubscriptionOnItsRuns()
	{
		Play.Start();
		Assert.StartsWith("state Logo", Play.Show());
		Assert.Contains("lamps on 5 broken 0, popup none, menu menuLogo", Play.Show());
		Assert.DoesNotContain("mask shown", Play.Show());
		Assert.Contains("[Music] plays mainMusic looped", Play.output.ToString());

		// With runsCount one below the subscription delay, launch shows the subscription popup in
		// state None instead of the logo menu.
		Play.Start(runs: RSettings.GetInt("dm.SubscriptionDelayA") - 1);
		Assert.Contains("state None", Play.Show());
		Assert.Contains("popup popupSubscriptionPrefab", Play.Show());
		Play.Run("press PopupController.Close", "wait 3");
		Assert.Contains("state Logo", Play.Show());
		Assert.Contains("popup none, menu menuLogo", Play.Show());
	}

	[Fact]
	public void ThrowingBreaksTheLampsPassesAndNextStartsTheFollowingLevel()
	{
		Play.Start();
		Play.Run("press GameController.StartNewGame", "wait 2");
		// The loop is capped at ten throws and stops once the state leaves Game. Each throw aims
		// 0.3 world units above the first lamp still on.
		for (int i = 0; i < 10 && Play.Show().StartsWith("state Game"); i++)
		{
			LampController lamp = System.Array.Find(Play.Lamps(), l => l.state == LampController.LampState.On);
			Play.Throw((Vector2)lamp.transform.position + new Vector2(0f, 0.3f));
			// Slot 1 is expected to drop by one per throw: -2 after the first (i = 0), -3 after
			// the second.
			Assert.Equal(-1 - i - 1, Play.Ammo()[1]);
		}
		// After passing level 1, Show already reports the next level's number.
		Assert.StartsWith("state Pass, level 2", Play.Show());
		Assert.Contains("lampBreakEffect (volume 0.", Play.output.ToString());
		Play.Run("wait 3", "press GameController.StartNextLevel", "wait 3");
		Assert.StartsWith("state Game, level 2", Play.Show());
		Assert.Contains("lamps on 3 broken 0", Play.Show());
	}

	[Fact]
	public void LevelsPastTheListComeReshuffledWithoutTheFirstTen()
	{
		Play.Start();
		MethodInfo prefab = typeof(GameController).GetMethod("GetPrefabWithIndex", BindingFlags.Instance | BindingFlags.NonPublic);
		// Empty entries are removed so a trailing newline does not count as a level.
		string[] list = ((TextAsset)Resources.Load("levels/levelsList")).text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
		// With 25 listed levels, segment is 15: every level except the first ten.
		int segment = list.Length - 10;
		List<string> first = new List<string>(), again = new List<string>();
		// Indices run two full segments past the end of the list, from list.Length to list.Length
		// + 2 * segment - 1.
		for (int i = 0; i < 2 * segment; i++)
		{
			first.Add(((GameObject)prefab.Invoke(Scene.controller, new object[] { list.Length + i })).name);
		}
		// Asking again for the first segment must return the same names, so the shuffled order is
		// kept rather than redrawn.
		for (int i = 0; i < segment; i++)
		{
			again.Add(((GameObject)prefab.Invoke(Scene.controller, new object[] { list.Length + i })).name);
		}
		Assert.Equal(first.GetRange(0, segment), again);
		// Each segment, once sorted, must equal entries 10 onward sorted: a permutation of the
		// later levels with no repeats.
		for (int s = 0; s < 2; s++)
		{
			List<string> part = first.GetRange(s * segment, segment);
			List<string> rest = new List<string>(list).GetRange(10, segment);
			part.Sort();
			rest.Sort();
			Assert.Equal(rest, part);
		}
	}

	[Fact]
	public void OutOfAmmoOffersContinueThenLoses()
	{
		Play.Start(3);
		Play.Run("press GameController.StartNewGame", "wait 3");
		Play.Throw(Play.Lamps()[0].transform.position);
		// WasteAmmo throws downward at most 30 times and stops as soon as any popup is visible.
		Play.WasteAmmo();
		Assert.Contains("popup popupContinuePrefab", Play.Show());
		// With no gems the purchase does nothing: ammo stays at 0/0/0/0 and the offer stays open.
		PlayerPrefs.SetInt("gemsCount", 0);
		Play.Run("press PopupContinueController.BtnBuyPressed");
		Assert.Contains("gems 0, ammo 0/0/0/0", Play.Show());
		Assert.Contains("popup popupContinuePrefab", Play.Show());
		PlayerPrefs.SetInt("gemsCount", 40);
		PopupContinueController offer = Object.FindObjectsOfType<PopupContinueController>()[0];
		Play.Run("press PopupContinueController.BtnBuyPressed", "wait 1");
		Assert.Equal(40 - offer.gemsCost, DataManager.Instance.gemsCount);
		// The offer's bullet type lands in slot (type + 1) % 4, so type 3 would fill slot 0.
		Assert.Equal(offer.bulletsCount, Play.Ammo()[((int)offer.bulletType + 1) % 4]);
		Assert.Contains("popup none", Play.Show());

		Play.WasteAmmo();
		Play.Run("wait 3");
		Assert.StartsWith("state Lose, level 4", Play.Show());
		Assert.Contains("lamps on 2 broken 0, popup none, menu menuLose", Play.Show());
		Assert.Contains("loseLevelEffect", Play.output.ToString());
		// Starting a new game after losing replays the same level with all its lamps restored.
		Play.Run("press GameController.StartNewGame", "wait 3");
		Assert.StartsWith("state Game, level 4", Play.Show());
		Assert.Contains("lamps on 2 broken 0", Play.Show());
	}

	[Fact]
	public void RepeatedFailsOfferTheSkip()
	{
		// Levels 16 and 17 both hold a gem.
		Play.Start(15);
		// One failure short of the threshold, so the next failure offers the skip.
		PlayerPrefs.SetInt("triesBeforeSkip", RSettings.GetInt("dm.FailsToSkipLevel") - 1);
		Play.Run("press GameController.StartNewGame", "wait 3");
		Play.WasteAmmo();
		Play.Run("key escape", "wait 1");
		Assert.Contains("popup popupSkipPrefab", Play.Show());
		Play.Run("press PopupSkipController.BtnSkipPressed", "wait 3");
		// Skipping moves from level 16 to 17 and takes the skip cost from the 40 starting gems.
		Assert.StartsWith("state Game, level 17, gems " + (40 - RSettings.GetInt("dm.SkipLevelCost")), Play.Show());
		Assert.Contains("popup none", Play.Show());
		// The level-17 gem carries id "16:0", one below the shown level number.
		Assert.Equal("16:0", System.Array.Find(Object.FindObjectsOfType<BonusController>(), bonus => bonus._type == BonusType.Diamond).gemId);
	}

	[Fact]
	public void EscapeClosesTheTopPopupOnlyAndNotWhileLoading()
	{
		Play.Start();
		// Settings is opened first and shop on top of it, so escape must reveal settings.
		Play.Run("press GameController.ShowPopupSettings", "press GameController.ShowPopupShop");
		Assert.Contains("popup popupShopPrefab", Play.Show());
		Play.Run("key escape");
		Assert.Contains("popup popupSettingsPrefab", Play.Show());
		// The private loading screen is turned on by reflection. While it is active, escape must
		// leave the popup open.
		GameObject loadingScreen = (GameObject)Scene.Get(Scene.controller, "_loadingScreen");
		loadingScreen.SetActive(true);
		Play.Run("key escape");
		Assert.Contains("popup popupSettingsPrefab", Play.Show());
		loadingScreen.SetActive(false);
		Play.Run("key escape");
		Assert.Contains("popup none", Play.Show());
		// Once every popup is closed, the shop button must be enabled again.
		Assert.False(Object.FindObjectsOfType<BtnShopController>()[0].disabled);
		Play.Run("press BtnShopController.BtnShopPressed");
		Assert.Contains("popup popupShopPrefab", Play.Show());
	}

	[Fact]
	public void ResultsBringOneOfferAtATimeInOrder()
	{
		Play.Start(2);
		// Both counters sit one below their thresholds, so a single result can trigger each offer.
		PlayerPrefs.SetInt("currentScore", RSettings.GetInt("dm.RateUsLevels") - 1);
		PlayerPrefs.SetInt("playsCount", RSettings.GetInt("dm.RemoveAdsPlays") - 1);
		Play.Run("press GameController.StartNewGame", "wait 3");
		Scene.controller.PassLevel();
		Play.Run("wait 4");
		Assert.Contains("popup popupRateUsPrefab", Play.Show());
		Play.Run("key escape");
		// Results alternate Pass, Lose, Pass, Lose, and each one should bring the next offer: rate
		// us, free gems, no ads, then an interstitial ad.
		Scene.controller.SetGameState(GameState.Lose);
		Play.Run("wait 3");
		Assert.Contains("popup popupFreeGemsPrefab", Play.Show());
		Play.Run("press PopupFreeGemsController.BtnOpenPressed");
		Assert.Equal(40 + RSettings.GetInt("dm.FreeGemsCount"), DataManager.Instance.gemsCount);
		Scene.controller.SetGameState(GameState.Pass);
		Play.Run("wait 3");
		Assert.Contains("popup popupNoAdsPrefab", Play.Show());
		Play.Run("key escape");
		Scene.controller.SetGameState(GameState.Lose);
		// Clearing the output means the ad check only sees this final result.
		Play.output.GetStringBuilder().Clear();
		Play.Run("wait 3");
		Assert.Contains("popup none", Play.Show());
		Assert.Contains("StartAdAtPlace p_game_over", Play.output.ToString());
	}

	[Fact]
	public void RemoveAdsShowsLoadingUntilTheStoreAnswersUnpaid()
	{
		Play.Start();
		Play.Run("press GameController.BtnRemoveAdsPressed");
		// The loading screen stays until the store answers, within 0.1 s. An unpaid answer leaves
		// popup ads enabled.
		Assert.Contains("loading shown", Play.Show());
		Play.Run("wait 0.1");
		Assert.DoesNotContain("loading shown", Play.Show());
		Assert.Contains("Purchaser: unpaid", Play.output.ToString());
		Assert.False(DataManager.Instance.popupAdsDisabled);
	}

	[Fact]
	public void PaidSubscriptionRewardsGemsAndBonusBullets()
	{
		Play.Start(3);
		// The store is set to answer paid, so subscribing succeeds and brings the reward popup.
		Purchaser.Instance.AnswerPaid(true);
		Play.Run("press GameController.ShowSubscription", "press SubscriptionController.BtnSubscribePressed", "wait 0.1");
		Assert.Contains("popup popupRewardPrefab", Play.Show());
		Play.Run("press PopupRewardController.BtnCollectPressed");
		Assert.Equal(40 + RSettings.GetInt("dm.SubscriptionGems"), DataManager.Instance.gemsCount);
		Play.Run("press GameController.StartNewGame", "wait 3");
		// Slot 1 starts the level with its normal bullets plus the subscription bonus.
		Assert.Equal(DataManager.Instance.Bullets(1) + DataManager.Instance.BonusBullets(1), Play.Ammo()[1]);
	}

	[Fact]
	public void AmmoButtonsChooseWeaponsAndThePistolFiresWhileStretched()
	{
		Play.Start(3);
		Play.Run("press GameController.StartNewGame", "wait 3", "press GameHudController.BtnBulletPressed 2");
		Assert.Contains("(slot 2, used 0)", Play.Show());
		Assert.Contains("shurikenChoiceEffect (volume 1", Play.output.ToString());
		// Choosing slot 0 (the pistol) opens the try-gun offer instead of selecting it.
		Play.Run("press GameHudController.BtnBulletPressed 0");
		Assert.Contains("popup popupTryGunPrefab", Play.Show());
		Play.Run("press PopupTryGunController.BtnBuyPressed");
		Assert.StartsWith("state Game, level 4, gems " + (40 - RSettings.GetInt("dm.TryGunCost")) + ", ammo 18/5/3/2 (slot 0", Play.Show());
		// Pixels maps world (0, -2) to 540 576 (960 - 2 * 192). Moving to 540 0 stretches five
		// units down.
		Play.Run("down 540 576", "move 540 0", "wait 1");
		// While held stretched for a second, the pistol keeps firing, which uses 3 to 5 of its 18
		// shots.
		Assert.InRange(Play.Ammo()[0], 13, 15);
		Assert.Contains("pistolsShotEffect (volume 0.7", Play.output.ToString());
		Play.Run("up", "wait 1");
		int left = Play.Ammo()[0];
		// Pressing again without stretching must fire nothing.
		Play.Run("down 540 576", "wait 1");
		Assert.Equal(left, Play.Ammo()[0]);
	}

	[Fact]
	public void MultiplierSplitsTheBulletOnce()
	{
		Play.Start(5);
		// A short stretch and release on this level hits the multiplier. Its split is checked by
		// counting bullets.
		Play.Run("press GameController.StartNewGame", "wait 3", "down 540 576", "move 540 0", "wait 0.3", "up", "wait 0.4");
		Assert.Contains("used 1), lamps on 2 broken 2", Play.Show());
		// Exactly two bullets exist, so the split happened once and did not repeat.
		Assert.Equal(2, ((List<GameObject>)Scene.Get(Scene.controller, "_allBullets")).Count);
	}

	[Fact]
	public void PickedGemCountsAndIsNotSpawnedAgain()
	{
		Play.Start(1);
		Play.Run("press GameController.StartNewGame", "wait 3");
		// The gem sits in line with world (0, 3). Collecting it raises 40 gems to 41.
		Play.Throw(new Vector2(0f, 3f));
		Assert.Equal(41, DataManager.Instance.gemsCount);
		Assert.Contains("gemAddedEffect", Play.output.ToString());
		Play.Run("wait 2", "press GameController.StartNewGame", "wait 3");
		// Replaying the level must not spawn the gem that was already collected.
		Assert.DoesNotContain(Object.FindObjectsOfType<BonusController>(), bonus => bonus._type == BonusType.Diamond);
	}
}
