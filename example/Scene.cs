// The host's part, as Unity's scene and prefabs would be: builds the scene with blank placeholders
// for the art, sets every serialized field by reflection as Unity's serializer does, registers a
// level prefab for each line of levelsList.txt, and runs frames for the commands it is given.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using ELBELIA;
using EZObjectPools;

public static class Scene
{
	/// <summary>
	/// Every simulated frame advances by this fixed step, so "wait 1" runs 60 frames and "wait 0.5"
	/// runs 30.
	/// </summary>
	public const float FrameTime = 1f / 60f;

	/// <summary>
	/// Field, Show and Shown read and write this controller by reflection, so Build must assign it
	/// before its first Field call.
	/// </summary>
	public static GameController controller;

	public static void Build()
	{
		Engine.Clear();
		GameObject root = new GameObject("Scene");
		// Root stays inactive until the last step of Build, so every field below is set before its
		// components are enabled, as with Unity's inactive objects.
		root.SetActive(false);
		Transform prefabs = Make("Prefabs", root.transform).transform;
		// The holder is inactive in its own right, so its children stay inactive templates after
		// root is activated.
		prefabs.gameObject.SetActive(false);

		GameObject camera = Make("Camera", root.transform);
		camera.transform.position = new Vector3(0f, 0f, -10f);
		camera.AddComponent<Camera>();
		// Two schemes, which DataManager picks by currentLevel modulo their count, so consecutive
		// levels alternate colours.
		Set(Make("DataManager", root.transform).AddComponent<DataManager>(), "_colorSchemes", new ColorScheme[]
		{
			new ColorScheme { subColor = new Color(0.2f, 0.6f, 1f) },
			new ColorScheme { subColor = new Color(1f, 0.4f, 0.3f) },
		});
		GameObject sound = Make("Sound", root.transform);
		sound.AddComponent<AudioSource>();
		sound.AddComponent<SoundController>();
		GameObject music = Make("Music", root.transform);
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicController>();
		Make("Purchaser", root.transform).AddComponent<Purchaser>();

		GameObject controllerObject = Make("GameController", root.transform);
		controller = controllerObject.AddComponent<GameController>();
		GameObject canvas = Make("Canvas", root.transform);
		// The 1080 by 1920 canvas size matches the scale Show uses to report the launcher in
		// canvas pixels.
		canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
		Set(controller, "_canvasTransform", canvas.transform);
		Set(controller, "_mainCamera", camera.GetComponent<Camera>());
		GameObject shop = Field("_btnShop", canvas.transform, 400f, 900f);
		shop.AddComponent<BtnShopController>();
		// Field looks up this exact field name on GameController, so its spelling must match the
		// declaration.
		GameObject popups = Field("_popupContanerTransform", canvas.transform);
		Set(popups.AddComponent<PopupContanerController>(), "_btnShop", shop.GetComponent<BtnShopController>());
		Field("_canvasContentTransform", canvas.transform);
		Field("_splashScreen", canvas.transform).AddComponent<SplashScreenController>();
		foreach (string name in new[] { "_screenMask", "_loadingScreen", "_btnSettings", "_btnRemoveAds",
			"_barProgress", "_btnPlay", "_helpHand" })
		{
			Field(name, canvas.transform);
		}
		foreach (string name in new[] { "_menuLogo", "_menuGame", "_menuLose" })
		{
			Field(name, canvas.transform).AddComponent<MenuController>();
		}
		((GameObject)Get(controller, "_menuGame")).AddComponent<GameHudController>();
		GameObject menuPass = Field("_menuPass", canvas.transform);
		Set(menuPass.AddComponent<PassMenuController>(), "_gemsBar", Make("GemsBar", menuPass.transform).transform);

		GameObject game = Make("Game", root.transform);
		foreach (string name in new[] { "_gameLayer", "_background", "_shadowsEffect", "_glowEffect", "_gooLinesContainer",
			"_particlesContaner" })
		{
			Field(name, game.transform);
		}
		// GetComponent finds a SpriteRenderer because Make adds one to every placeholder.
		Set(controller, "gameShadowRenderer", Make("GameShadow", game.transform).GetComponent<SpriteRenderer>());
		// Puts the launcher at (0, -2) in world units, the point Show converts to canvas pixels.
		Field("_gooObject", game.transform, 0f, -2f);
		EZObjectPool pool = Make("GooPool", game.transform).AddComponent<EZObjectPool>();
		// The pool's template sits under the inactive prefabs holder, like the other templates.
		Set(pool, "_template", Make("GooPiece", prefabs));
		Set(controller, "_gooPool", pool);

		// Prefabs, kept under an inactive holder.
		Field("_gemBigPrefab", prefabs).AddComponent<RectTransform>();
		Field("_gooLinePrefab", prefabs).AddComponent<GooLineController>();
		Field("_breakeEffectPrefab", prefabs).AddComponent<BreakeEffectController>();
		foreach (string name in new[] { "_sparklesEffectPrefab", "_X2EffectPrefab", "_X3EffectPrefab", "_X4EffectPrefab" })
		{
			Field(name, prefabs);
		}
		Set(controller, "_bonusGemPrefab", Bonus(prefabs, BonusType.Diamond, 0f, 0f));
		Set(controller, "_bonusBatteryPrefab", Bonus(prefabs, BonusType.Battery, 0f, 0f));
		Popup<PopupController>("_popupSettingsPrefab", prefabs);
		Popup<PopupController>("_popupShopPrefab", prefabs);
		Popup<PopupController>("_popupRateUsPrefab", prefabs);
		Popup<SubscriptionController>("_popupSubscriptionPrefab", prefabs);
		Popup<PopupContinueController>("_popupContinuePrefab", prefabs);
		Popup<PopupSkipController>("_popupSkipPrefab", prefabs);
		Popup<PopupTryGunController>("_popupTryGunPrefab", prefabs);
		Popup<PopupRewardController>("_popupRewardPrefab", prefabs);
		Popup<PopupFreeGemsController>("_popupFreeGemsPrefab", prefabs);
		Popup<PopupNoAdsController>("_popupNoAdsPrefab", prefabs);
		GameObject pistol = Make("Pistol", prefabs);
		// With a count of 0, Bullets puts the BulletController on the group itself, so the
		// pistol's shot is a single bullet.
		Set(pistol.AddComponent<PistolController>(), "_shotPrefab", Bullets("Shot", prefabs, BulletType.Bullet, 0));
		// The array order (pistol, balls, shurikens, bombs) gives ammo slots 0 to 3, the order
		// DataManager's tables use; the groups hold 1, 1, 2 and 1 bullets.
		Set(controller, "_bulletPrefabs", new GameObject[]
		{
			pistol,
			Bullets("Balls", prefabs, BulletType.Ball, 1),
			Bullets("Shurikens", prefabs, BulletType.Shuriken, 2),
			Bullets("Bombs", prefabs, BulletType.Bomb, 1),
		});
		// The logo, lose and pass prefabs each get 5 lamps at height 4, one unit above the game
		// levels.
		Set(controller, "_lampsLogoPrefab", Level("LampsLogo", prefabs, 5, 4f));
		Set(controller, "_lampsLosePrefab", Level("LampsLose", prefabs, 5, 4f));
		Set(controller, "_lampsPassPrefab", Level("LampsPass", prefabs, 5, 4f));
		// RemoveEmptyEntries drops blank entries, so a trailing newline adds no level.
		string[] levels = ((TextAsset)Resources.Load("levels/levelsList")).text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
		// Traced: i = 0 gives 2 lamps and no bonus; i = 1 gives 3 lamps and a gem; i = 2 gives 4
		// lamps and an X2; i = 3 gives 2 lamps, a gem and a battery.
		for (int i = 0; i < levels.Length; i++)
		{
			// A few lamps each; gems on odd levels, an X2 on every third, a battery on every fourth.
			GameObject level = Level(levels[i], prefabs, 2 + i % 3, 3f);
			if (i % 2 == 1)
			{
				Bonus(level.transform, BonusType.Diamond, 0f, 1f);
			}
			if (i % 3 == 2)
			{
				Bonus(level.transform, BonusType.X2, 0f, 0.5f);
			}
			if (i % 4 == 3)
			{
				// BonusController applies this colour to its sprite in Start, and only for
				// batteries.
				Bonus(level.transform, BonusType.Battery, 2f, 0f).GetComponent<BonusController>().color = new Color(1f, 1f, 0f);
			}
			// Registered under the same text as its line in the list, so a load by that name
			// returns this prefab.
			Resources.Register(levels[i], level);
		}
		// Every non-public AudioClip field of GameController gets a clip named after the field
		// without its leading underscores.
		foreach (FieldInfo field in typeof(GameController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			if (field.FieldType == typeof(AudioClip))
			{
				field.SetValue(controller, new AudioClip(field.Name.TrimStart('_')));
			}
		}
		// Activation comes last, after all fields and prefabs are in place.
		root.SetActive(true);
	}

	// A placeholder: a blank sprite that can be animated.
	private static GameObject Make(string name, Transform parent, float x = 0f, float y = 0f)
	{
		GameObject obj = new GameObject(name);
		// Passing false keeps the local transform, so the local position set next is relative to
		// the parent.
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = new Vector3(x, y, 0f);
		obj.AddComponent<SpriteRenderer>();
		obj.AddComponent<Animator2D>();
		return obj;
	}

	// A placeholder set into the GameController field of that name (a GameObject, Transform or RectTransform).
	private static GameObject Field(string name, Transform parent, float x = 0f, float y = 0f)
	{
		// The object's name drops the leading underscore, so "_btnShop" becomes "btnShop".
		GameObject obj = Make(name.TrimStart('_'), parent, x, y);
		// The name must be a non-public instance field of GameController; otherwise field is null
		// and reading FieldType throws.
		FieldInfo field = typeof(GameController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		if (field.FieldType == typeof(RectTransform))
		{
			obj.AddComponent<RectTransform>();
		}
		// A GameObject field receives the object itself; any other field type receives its
		// transform, which is taken to be the RectTransform added above when one is needed.
		field.SetValue(controller, field.FieldType == typeof(GameObject) ? (object)obj : obj.transform);
		return obj;
	}

	private static void Popup<T>(string name, Transform prefabs) where T : PopupController, new()
	{
		// The component is added after Field has stored the object, so the field holds the prefab
		// that carries it.
		Field(name, prefabs).AddComponent<T>();
	}

	// A group of bullets held together on the launcher; with count 0, one bullet alone.
	private static GameObject Bullets(string name, Transform parent, BulletType type, int count)
	{
		GameObject group = Make(name, parent);
		// Math.Max makes a count of 0 still run once, and that one BulletController then goes on
		// the group.
		for (int i = 0; i < Math.Max(count, 1); i++)
		{
			// Bullets are centred and spaced 0.3 apart: a count of 2 puts them at -0.15 and 0.15,
			// and a count of 1 at 0.
			GameObject bullet = count == 0 ? group : Make(name + i, group.transform, (i - (count - 1) * 0.5f) * 0.3f);
			bullet.AddComponent<BulletController>().type = type;
		}
		return group;
	}

	private static GameObject Bonus(Transform parent, BonusType type, float x, float y)
	{
		// The object is named after the enum member, for example "Diamond" or "X2".
		GameObject bonus = Make(type.ToString(), parent, x, y);
		bonus.AddComponent<BonusController>()._type = type;
		return bonus;
	}

	// Lamps in a row at that height, each with a two-piece collider for its shards.
	private static GameObject Level(string name, Transform parent, int lamps, float y)
	{
		GameObject level = Make(name, parent);
		level.AddComponent<LevelController>();
		for (int i = 0; i < lamps; i++)
		{
			// Lamps are centred and spaced 1.5 apart: 5 lamps sit at -3, -1.5, 0, 1.5 and 3, and 2
			// lamps at -0.75 and 0.75.
			GameObject lamp = Make("Lamp" + i, level.transform, (i - (lamps - 1) * 0.5f) * 1.5f, y);
			lamp.AddComponent<LampController>();
			PolygonCollider2D collider = lamp.AddComponent<PolygonCollider2D>();
			// The two paths are mirrored triangles that share the edge from (0, 0.3) to (0, -0.3);
			// BreakeEffectController moves each shard along its centre's direction, so the left
			// shard, centred at (-0.1, -0.1), flies down-left and the right one down-right.
			collider.SetPath(0, new[] { new Vector2(-0.3f, -0.3f), new Vector2(0f, 0.3f), new Vector2(0f, -0.3f) });
			collider.SetPath(1, new[] { new Vector2(0.3f, -0.3f), new Vector2(0f, 0.3f), new Vector2(0f, -0.3f) });
		}
		return level;
	}

	private static void Set(object target, string name, object value)
	{
		// The lookup covers the runtime type's own instance fields, public or not; an unknown name
		// makes GetField return null, and the SetValue call then throws.
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	public static object Get(object target, string name)
	{
		// Uses the same lookup as Set, with the same failure on an unknown name.
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
	}

	public static void Wait(float seconds)
	{
		// Frames are rounded from seconds: 0.5 becomes 30 frames, and anything under half a frame,
		// such as 0.001, runs none.
		for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--)
		{
			Engine.RunFrame(FrameTime);
		}
	}

	// Runs one command: wait, down, move, up, key escape, press, show.
	public static void Run(string line)
	{
		// Runs of spaces collapse, and a blank line yields no words and is ignored.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		switch (words[0])
		{
			case "wait":
				// Wait runs its own frames and returns, so it skips the single frame that the
				// input commands run.
				Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
				return;
			case "down":
			case "move":
				Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture),
					float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
				// Both commands hold the button, but only "down" flags a new press.
				Input.mouseDown = words[0] == "down";
				Input.mouseHeld = true;
				break;
			case "up":
				Input.mouseHeld = false;
				Input.mouseUp = true;
				break;
			case "key":
				// Any key other than "escape" clears the escape flag instead of setting it.
				Input.escapeDown = words[1] == "escape";
				break;
			case "press":
				Press(words[1], words.Length > 2 ? words[2] : null);
				return;
			case "show":
				Console.WriteLine(Show());
				return;
			default:
				Console.WriteLine("unknown command: " + line);
				return;
		}
		// Each input command is followed by exactly one frame, so the game reads the new input
		// state.
		Engine.RunFrame(FrameTime);
	}

	// A button press: the public method of the active component of that type, as a button's OnClick calls it.
	private static void Press(string target, string argument)
	{
		string[] parts = target.Split('.');
		// The type name is looked up in GameController's assembly, so
		// "GameHudController.BtnBulletPressed 2" finds the HUD type.
		Type type = typeof(GameController).Assembly.GetType(parts[0]);
		UnityEngine.Object[] found = type == null ? new UnityEngine.Object[0] : UnityEngine.Object.FindObjectsOfType(type);
		MethodInfo method = type == null ? null : type.GetMethod(parts[1]);
		if (found.Length == 0 || method == null)
		{
			Console.WriteLine("no active " + target);
			return;
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] args = new object[parameters.Length];
		if (argument != null)
		{
			// The argument is converted to the first parameter's type with invariant culture, so
			// "2" becomes the int 2.
			args[0] = Convert.ChangeType(argument, parameters[0].ParameterType, CultureInfo.InvariantCulture);
		}
		else if (parameters.Length > 0)
		{
			// Without an argument, the first parameter takes its declared default value.
			args[0] = parameters[0].DefaultValue;
		}
		// Only the first component found is invoked.
		method.Invoke(found[0], args);
	}

	public static string Show()
	{
		int on = 0, broken = 0;
		LevelController level = (LevelController)Get(controller, "_levelController");
		// With no level loaded, no lamps are counted and both totals stay 0.
		foreach (LampController lamp in level == null ? new LampController[0] : (LampController[])Get(level, "_lamps"))
		{
			on += lamp.state == LampController.LampState.On ? 1 : 0;
			broken += lamp.state == LampController.LampState.Broken ? 1 : 0;
		}
		GameObject popup = (GameObject)Get(controller, "_popup");
		MenuController menu = (MenuController)Get(controller, "_activeMenuController");
		// The launcher goes to viewport coordinates from 0 to 1, which are then scaled to canvas
		// pixels: viewport (0.5, 0.25) prints as 540 480.
		Vector3 goo = Camera.main.WorldToViewportPoint(((GameObject)Get(controller, "_gooObject")).transform.position);
		// The level is printed from one, so currentLevel 0 shows as "level 1".
		return "state " + Get(controller, "_gameState") + ", level " + (DataManager.Instance.currentLevel + 1)
			+ ", gems " + DataManager.Instance.gemsCount
			+ ", ammo " + string.Join("/", (int[])Get(controller, "_bulletsCount"))
			+ " (slot " + controller.activeBulletIndex + ", used " + Get(controller, "_ammoUsed") + ")"
			+ ", lamps on " + on + " broken " + broken
			+ ", popup " + (popup == null ? "none" : popup.name)
			+ ", menu " + (menu == null || !menu.gameObject.activeSelf ? "none" : menu.gameObject.name)
			+ ", launcher " + Mathf.RoundToInt(goo.x * 1080f) + " " + Mathf.RoundToInt(goo.y * 1920f)
			+ Shown("splash", "_splashScreen") + Shown("mask", "_screenMask") + Shown("loading", "_loadingScreen");
	}

	private static string Shown(string label, string field)
	{
		// A label is added only while that GameObject is itself active.
		return ((GameObject)Get(controller, field)).activeSelf ? ", " + label + " shown" : "";
	}
}
