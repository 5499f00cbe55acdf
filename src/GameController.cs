/*
 * Runs one Unity scene as a state machine over GameState. When the splash finishes, ActivateGame
 * opens either a subscription popup or the Logo screen. SetGameState fades a screen mask,
 * crossfades the music and then calls SwitchGameState, which replaces the level and the menu. In
 * the Game state, Update turns a mouse drag into a goo line pulled from a fixed goo position, aims
 * the current bullet and throws it on release, counting ammo per slot in _bulletsCount. Static
 * events subscribed in OnEnable drive lighting, camera shake and sounds. Popups stack two deep and
 * block input while one is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EZObjectPools;
using ELBELIA;

/// <summary>
/// None is the field's default value. If a popup closes while the state is still None, as after the
/// subscription popup that ActivateGame can open, PopupWillClose moves on to Logo.
/// </summary>
public enum GameState : byte
{
	None,
	Logo,
	Game,
	Pass,
	Lose,
}

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Raised first thing in every SwitchGameState, before the old bullet, level and particles are
	/// destroyed.
	/// </summary>
	public static event System.Action OnGameResetted;
	/// <summary>
	/// Carries the active scheme's subColor scaled by the current light level, with alpha forced to
	/// 1. It is raised only from UpdateGameLightening and only while a level controller exists.
	/// </summary>
	public static event System.Action<Color> OnObstaclesColorChanged;

	/// <summary>
	/// Assigned in Start, not Awake, so it reads null until this component's Start has run.
	/// </summary>
	public static GameController Instance = null;

	[SerializeField]
	private Camera _mainCamera = null;
	[SerializeField]
	private GameState _gameState;

	[Header("UI components")]
	[SerializeField]
	private RectTransform _canvasTransform = null;
	[SerializeField]
	private RectTransform _canvasContentTransform = null;
	[SerializeField]
	private RectTransform _popupContanerTransform = null;

	[SerializeField]
	private GameObject _splashScreen = null;
	[SerializeField]
	private GameObject _screenMask = null;
	[SerializeField]
	private GameObject _loadingScreen = null;

	[SerializeField]
	private GameObject _btnSettings = null;
	[SerializeField]
	private GameObject _btnRemoveAds = null;
	[SerializeField]
	private GameObject _barProgress = null;
	[SerializeField]
	private GameObject _btnShop = null;
	[SerializeField]
	private GameObject _btnPlay = null;

	[SerializeField]
	private GameObject _menuLogo = null;
	[SerializeField]
	private GameObject _menuGame = null;
	[SerializeField]
	private GameObject _menuLose = null;
	[SerializeField]
	private GameObject _menuPass = null;

	[SerializeField]
	private GameObject _gemBigPrefab = null;
	[SerializeField]
	private GameObject _popupSettingsPrefab = null;
	[SerializeField]
	private GameObject _popupShopPrefab = null;
	[SerializeField]
	private GameObject _popupSubscriptionPrefab = null;
	[SerializeField]
	private GameObject _popupContinuePrefab = null;
	[SerializeField]
	private GameObject _popupSkipPrefab = null;
	[SerializeField]
	private GameObject _popupTryGunPrefab = null;
	[SerializeField]
	private GameObject _popupRewardPrefab = null;
	[SerializeField]
	private GameObject _popupFreeGemsPrefab = null;
	[SerializeField]
	private GameObject _popupRateUsPrefab = null;
	[SerializeField]
	private GameObject _popupNoAdsPrefab = null;

	/// <summary>
	/// The bullet sitting on the goo. For slot 0 it is a pistol moved beside the goo; for other
	/// slots it is a group whose children are the bullets actually thrown.
	/// </summary>
	private GameObject _bullet = null;
	private GameObject _popup = null;
	/// <summary>
	/// Holds at most one hidden popup; showing a third popup destroys the older saved one.
	/// </summary>
	private GameObject _popupSaved = null;
	/// <summary>
	/// Non-null from mouse press until the goo return finishes. Update treats it as the
	/// drag-in-progress flag and also uses it to keep pistol auto-fire running.
	/// </summary>
	private GooLineController _curentGooLineController;
	private bool _helpHandDisabled = false;
	/// <summary>
	/// Counts down in Update while the help hand is enabled; any negative value stops the
	/// countdown.
	/// </summary>
	private float _animateHelpHandTimer = 0f;
	private float _lastSelectedBoneMinSize = 0f;
	private float _distToStopLastSelecteedBoneScale = 0f;
	/// <summary>
	/// True from mouse release until the goo has slid back home; new presses are ignored during
	/// that time.
	/// </summary>
	private bool _gooDisabled = false;

	[SerializeField]
	private SpriteRenderer gameShadowRenderer = null;
	[SerializeField]
	private GameObject _gooObject = null;
	[SerializeField]
	private GameObject _helpHand = null;
	[Header("Game components")]
	[SerializeField]
	private float maxShadowLevel = 0.6f;
	[SerializeField]
	private GameObject _gameLayer = null;
	[SerializeField]
	private GameObject _background = null;
	[SerializeField]
	private GameObject _shadowsEffect = null;
	[SerializeField]
	private GameObject _glowEffect = null;
	[SerializeField]
	private Transform _gooLinesContainer = null;
	[SerializeField]
	private Transform _particlesContaner = null;
	[SerializeField]
	private EZObjectPool _gooPool = null;
	[SerializeField]
	private GameObject _gooLinePrefab = null;
	[SerializeField]
	private GameObject _bonusGemPrefab = null;
	[SerializeField]
	private GameObject _bonusBatteryPrefab = null;
	[SerializeField]
	private GameObject _breakeEffectPrefab = null;
	[SerializeField]
	private GameObject _sparklesEffectPrefab = null;
	[SerializeField]
	private GameObject _X2EffectPrefab = null;
	[SerializeField]
	private GameObject _X3EffectPrefab = null;
	[SerializeField]
	private GameObject _X4EffectPrefab = null;

	[SerializeField]
	private GameObject[] _bulletPrefabs = null;
	[HideInInspector]
	public int _activeBulletIndex = -1;
	/// <summary>
	/// Four ammo slots. A count of -1, as set by ResetBullets for the first three levels, never
	/// reaches zero when decremented (-1, -2, -3 and so on), so that slot behaves as unlimited.
	/// </summary>
	private int[] _bulletsCount = new int[4];
	/// <summary>
	/// Home position of the goo, captured in Start. Drags are measured from it, and a bullet below
	/// its y no longer counts as in flight.
	/// </summary>
	private Vector3 _gooPosition = Vector3.zero;
	private Vector3 _initTouchPos = Vector3.zero;
	private Vector3 _lastTouchPos = Vector3.zero;
	private Vector3 _helpHandPosition = Vector3.zero;
	/// <summary>
	/// Interval between repeated help-hand animations once the first one has played.
	/// </summary>
	private float _handAnimationCooldown = 4.0f;
	/// <summary>
	/// Delay before the first help-hand animation after a level becomes playable or after a throw.
	/// </summary>
	private float _animateHandCooldown = 6.0f;

	[SerializeField]
	private GameObject _lampsLogoPrefab = null;
	[SerializeField]
	private GameObject _lampsLosePrefab = null;
	[SerializeField]
	private GameObject _lampsPassPrefab = null;
	private GameObject _level = null;
	private LevelController _levelController = null;

	private MenuController _activeMenuController = null;

	private List<GameObject> _allBullets = new List<GameObject>();
	/// <summary>
	/// Eased toward _lightIntensityTarget in Update. ShakeGame can push it up temporarily.
	/// </summary>
	private float _lightIntensity = 1.0f;
	private float _lightIntensityTarget = 1.0f;
	/// <summary>
	/// Seconds between pistol shots while the goo is held at full stretch.
	/// </summary>
	private float _gunShotCooldown = 0.3f;
	/// <summary>
	/// Throttles the lamp-break sound to at most one play per 0.05 seconds.
	/// </summary>
	private float lampBreakEffectCooldown = 0f;

	[Header("Game music")]
	[SerializeField]
	private AudioClip _mainMusic = null;
	[SerializeField]
	private AudioClip _gameMusic = null;

	[Header("Game sounds")]
	[SerializeField]
	private AudioClip buttonPressEffect = null;
	[SerializeField]
	private AudioClip passLevelEffect = null;
	[SerializeField]
	private AudioClip loseLevelEffect = null;
	[SerializeField]
	private AudioClip popupEffect = null;
	[SerializeField]
	private AudioClip gemAddedEffect = null;
	[SerializeField]
	private AudioClip lampBreakEffect = null;
	[SerializeField]
	private AudioClip bulletBounceScreenEffect = null;
	[SerializeField]
	private AudioClip bulletBounceMetalEffect = null;
	[SerializeField]
	private AudioClip pickupGemEffect = null;
	[SerializeField]
	private AudioClip lampsSwitchOnEffect_0 = null;
	[SerializeField]
	private AudioClip lampsSwitchOnEffect_1 = null;
	[SerializeField]
	private AudioClip lampBlinkEffect = null;
	[SerializeField]
	private AudioClip lampSwitchOffEffect = null;
	[SerializeField]
	private AudioClip ballChoiceEffect = null;
	[SerializeField]
	private AudioClip shurikenChoiceEffect = null;
	[SerializeField]
	private AudioClip bombExplosionEffect = null;
	[SerializeField]
	private AudioClip bombChoiceEffect = null;
	[SerializeField]
	private AudioClip pistolsChoiceEffect = null;
	[SerializeField]
	private AudioClip pistolsShotEffect = null;

	[HideInInspector]
	public float levelProgress = 0f;
	private bool _levelPassed = false;
	/// <summary>
	/// The first loss in a level opens the continue popup; the second one ends the level.
	/// </summary>
	private bool _continueUsed = false;
	private float _energyPercent = 0f;
	private int _ammoUsed = 0;
	private bool _gunShotActive = false;
	/// <summary>
	/// 0 means the pistol is unarmed. -1 is set on arming so the next frame fires at once, because
	/// -1 minus deltaTime is already at or below 0. After that it counts down from
	/// _gunShotCooldown.
	/// </summary>
	private float _gunShotDelay = 0f;
	/// <summary>
	/// Resource paths, one per line, read once from levels/levelsList.
	/// </summary>
	private string[] levelsList;
	/// <summary>
	/// Throw strength from UpdateCurrentGooLine: 0 at stretch distance 1, rising to 1 at the goo
	/// line's maxDistance.
	/// </summary>
	private float bulletSpeedFactor = 1f;
	private float gooReturnTimer = 0f;
	private List<string> shufledList = null;
	/// <summary>
	/// Segment index the cached shuffled list was built for; -1 until the first build.
	/// </summary>
	private int shufledSeed = -1;
	private Vector3 bulletThrowDirection = Vector3.zero;
	/// <summary>
	/// Start point and full offset for the goo's slide home; gooReturnTimer (0 to 1) interpolates
	/// along gooDeltaPosition.
	/// </summary>
	private Vector3 gooFromPosition = Vector3.zero;
	private Vector3 gooDeltaPosition = Vector3.zero;

	#region GetSet
	/// <summary>
	/// Writing this property also rebuilds the bullet on the goo through CreateBullet. Code in this
	/// class writes the field directly when it does not want a rebuild.
	/// </summary>
	public int activeBulletIndex
	{
		get
		{
			return _activeBulletIndex;
		}
		set
		{
			_activeBulletIndex = value;
			CreateBullet(value);
		}
	}

	public PopupContanerController popupContanerController
	{
		get
		{
			// Looked up with GetComponent on every access; nothing is cached.
			return _popupContanerTransform.gameObject.GetComponent<PopupContanerController>();
		}
	}
	#endregion
	#region MetodsEvents

    void Start()
    {
		// Control stays on the splash until SplashScreenController.OnFinished calls ActivateGame.
		Instance = this;
		ParseLevelsData();
		_splashScreen.SetActive(true);
        // show splashscreen
        _screenMask.GetComponent<Animator2D>().Activate(true).SetColor(Color.black);
		_btnSettings.SetActive(true);
		_btnRemoveAds.SetActive(true);
		_barProgress.SetActive(true);
		_btnShop.SetActive(true);
		_btnPlay.SetActive(true);
		_popupContanerTransform.gameObject.SetActive(true);
		_loadingScreen.SetActive(false);
		_gooObject.SetActive(false);
		_helpHand.SetActive(false);
		// These positions become the home positions of the goo and the help hand for the rest of
		// the session.
		_gooPosition = _gooObject.transform.position;
		_helpHandPosition = _helpHand.transform.position;
		_background.SetActive(true);
		_shadowsEffect.SetActive(true);
		_glowEffect.SetActive(true);
    }

	/// <summary>
	/// Loads the list only once. RemoveEmptyEntries drops blank lines, including the empty piece
	/// after a trailing newline: for example, "a\nb\n" gives two entries.
	/// </summary>
	private void ParseLevelsData()
	{
		if (levelsList == null)
		{
			TextAsset textAsset = (TextAsset)Resources.Load("levels/levelsList");
			levelsList = textAsset.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
		}
	}

	private void ActivateGame()
	{
		#region !!!TEMP!!!
		SoundController.Instance.PlayAudioClip(buttonPressEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(lampBreakEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(bulletBounceScreenEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(bulletBounceMetalEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(pickupGemEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(lampsSwitchOnEffect_0, 0, 1, false);
		SoundController.Instance.PlayAudioClip(lampsSwitchOnEffect_1, 0, 1, false);
		SoundController.Instance.PlayAudioClip(lampBlinkEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(lampSwitchOffEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(ballChoiceEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(shurikenChoiceEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(bombExplosionEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(bombChoiceEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(pistolsChoiceEffect, 0, 1, false);
		SoundController.Instance.PlayAudioClip(pistolsShotEffect, 0, 1, false);
		#endregion
		// Opens the subscription offer only when not subscribed, the delay setting is positive,
		// runsCount is a multiple of it, and the store is initialized. With a delay of 3, runs 0,
		// 3 and 6 qualify. A delay of zero or less turns the offer off, and the check also runs
		// before the modulo, so the modulo never divides by zero.
		int subsDelay = RSettings.GetInt("dm.SubscriptionDelayA");
		if (!DataManager.Instance.subscriptionActive
			&& (subsDelay > 0)
			&& (DataManager.Instance.runsCount % subsDelay == 0)
			&& (Purchaser.Instance.IsInitialized()))
		{
			// The state is left as None here, so closing this popup leads to the Logo screen
			// through PopupWillClose.
			ShowSubscription(true);
		}
		else
		{
			_gameState = GameState.Logo;
			SwitchGameState();
		}
		// Menu music starts in both branches.
		MusicController.Instance.musicVolume = 0.8f;
		MusicController.Instance.FadeAudioClipIn(_mainMusic, 1f);
	}

	private void OnEnable()
	{
		// Every subscription here is removed in OnDisable, so the static events do not keep
		// calling a disabled controller.
		LevelController.OnEnergyPercentChanged += OnEnergyPercentChanged;
		LevelController.OnLightingPercentChanged += OnLightingPercentChanged;
		BulletController.OnBulletCollided += ShakeGame;
		LampController.OnLampStateChanged += OnLampStateChanged;
		DataManager.OnStoreProcessing += OnStoreProcessing;
		SplashScreenController.OnFinished += ActivateGame;
	}

	private void OnDisable()
	{
		LevelController.OnEnergyPercentChanged -= OnEnergyPercentChanged;
		LevelController.OnLightingPercentChanged -= OnLightingPercentChanged;
		BulletController.OnBulletCollided -= ShakeGame;
		LampController.OnLampStateChanged -= OnLampStateChanged;
		DataManager.OnStoreProcessing -= OnStoreProcessing;
		SplashScreenController.OnFinished -= ActivateGame;
	}

	//Approximately equal
	private bool V3Equal(Vector3 a, Vector3 b)
	{
		// Squared distance under 0.0001 means the points are less than 0.01 units apart.
		return Vector3.SqrMagnitude(a - b) < 0.0001f;
	}

	void Update()
    {
		// Lighting eases even while menus or popups block play. At 30% per frame, moving from 0
		// toward 1 gives 0.3, 0.51, 0.657 and so on, until the gap is within 0.01.
		if (Mathf.Abs(_lightIntensity - _lightIntensityTarget) > 0.01f)
		{
			_lightIntensity = Mathf.Lerp(_lightIntensity, _lightIntensityTarget, 0.3f);
			UpdateGameLightening();
		}

		// Input and bullet logic run only in a ready Game level with no mask and no popup on
		// screen.
		if (_gameState != GameState.Game
			|| _levelController == null
			|| !_levelController.ready
			|| _screenMask.activeSelf
			|| popupVisible)
		{
			// some screen is visible
			return;
		}

		if (!_helpHandDisabled && _animateHelpHandTimer >= 0f)
		{
			_animateHelpHandTimer -= Time.deltaTime;
			if (_animateHelpHandTimer <= 0f)
			{
				AnimateHelpHand();
				_animateHelpHandTimer = _handAnimationCooldown;
			}
		}

		if (lampBreakEffectCooldown > 0f)
		{
			lampBreakEffectCooldown -= Time.deltaTime;
		}

		// Destroyed bullets compare equal to null in Unity. Walking backwards keeps the remaining
		// indices valid during RemoveAt.
		for (int i = _allBullets.Count - 1; i >= 0; i--)
		{
			if (_allBullets[i] == null)
			{
				_allBullets.RemoveAt(i);
			}
		}

		// With no ammo left, the level is lost only after no remaining bullet is above the goo's
		// y. LoseLevel is then called on each frame until it opens a popup or changes state. The
		// return stops the drag code from running with slot -1.
		if (_activeBulletIndex < 0)
		{
			// no more bullets
			bool bulletsInFlight = false;
			foreach (GameObject bulletNode in _allBullets)
			{
				if (bulletNode.transform.position.y > _gooPosition.y)
				{
					bulletsInFlight = true;
					break;
				}
			}
			if (!bulletsInFlight)
			{
				LoseLevel();
			}
			return;
		}

		// Pistol auto-fire: it runs while a line is held, slot 0 is active and the pistol is armed
		// (delay nonzero).
		if (_curentGooLineController != null && _activeBulletIndex == 0 && _bullet != null
			&& _gunShotDelay != 0f)
		{
			_gunShotDelay -= Time.deltaTime;
			if (_gunShotDelay <= 0f)
			{
				//shooting
				PistolController shotgun = _bullet.GetComponent<PistolController>();
				GameObject bulletNode = shotgun.DoShot(bulletThrowDirection);
				PlayGameEffect(GameEffect.PistolsShot);
				_allBullets.Add(bulletNode);
				_ammoUsed++;
				_helpHandDisabled = true;
				// DecreaseBulletCount can move _activeBulletIndex off slot 0 when the pistol runs
				// dry. The check below then removes the pistol, loads the next slot and drops the
				// line.
				DecreaseBulletCount();

				if (_activeBulletIndex == 0)
				{
					_gunShotDelay = _gunShotCooldown;
				}
				else
				{
					shotgun.HideAndRemove();
					_bullet = null;
					CreateBullet(_activeBulletIndex);
					RemoveCurrentGooLine();
					// return goo line
					_gooObject.transform.position = _gooPosition;
					_gunShotActive = false;
					_gunShotDelay = 0f;
				}
			}
		}

		// The goo slides home over 0.1 seconds, because the timer grows at ten times deltaTime. At
		// 60 frames per second that takes about six frames.
		if (_gooDisabled && _curentGooLineController != null)
		{
			// animate goo return
			gooReturnTimer = Mathf.Clamp01(gooReturnTimer + Time.deltaTime * 10f);
			_gooObject.transform.position = gooFromPosition + gooDeltaPosition * gooReturnTimer;
			if (gooReturnTimer < 1f)
			{
				_curentGooLineController.DrawLine(_gooPosition, 1f,
				_gooObject.transform.position, 1f, false);
			}
			else
			{
				RemoveCurrentGooLine();
				// return goo line
				_gooObject.transform.position = _gooPosition;
				// bullets throw
				if (V3Equal(bulletThrowDirection, Vector3.zero)
					|| _activeBulletIndex == 0)
				{
					// reset bullet to idle
					_bullet.transform.eulerAngles = Vector3.zero;
				}
				else if (_activeBulletIndex != 0)
				{
					// Every child of the group is thrown and counted in _ammoUsed, but the slot
					// count drops only once per release.
					for (int i = _bullet.transform.childCount - 1; i >= 0; i--)
					{
						GameObject bulletNode = _bullet.transform.GetChild(i).gameObject;
						bulletNode.GetComponent<BulletController>().Throw(
							bulletThrowDirection, bulletSpeedFactor, i);
						_allBullets.Add(bulletNode);
						// count ammo
						_ammoUsed++;
						_helpHandDisabled = true;
					}
					DecreaseBulletCount();
					CreateBullet(_activeBulletIndex);
				}
				_gooDisabled = false;
				if (!_helpHandDisabled)
				{
					// On the first level the hand replays at once; on later levels it waits for
					// _animateHandCooldown.
					_animateHelpHandTimer = DataManager.Instance.currentLevel == 0 ? 0f : _animateHandCooldown;
				}
			}
		}
		else
		{

			//mouse down
			if (Input.GetMouseButtonDown(0) && _bullet != null && _curentGooLineController == null)
			{
				Vector3 pos = mouseScreenPosition;
				// A press counts only within 2 world units of the goo home, since 4 is the squared
				// radius.
				if ((pos - _gooPosition).sqrMagnitude <= 4f)
				{
					StartNewGooLine(pos, _gooObject.GetComponent<SpriteRenderer>().color);
				}
			}

			//mouse hold
			if (Input.GetMouseButton(0) && _curentGooLineController != null)
			{
				UpdateCurrentGooLine();
			}

			//mouse up
			if (Input.GetMouseButtonUp(0) && _curentGooLineController != null)
			{
				// Release starts the slide home from wherever the goo was dragged.
				_gooDisabled = true;
				gooReturnTimer = 0f;
				gooFromPosition = _gooObject.transform.position;
				gooDeltaPosition = _gooPosition - gooFromPosition;
			}
		}
    }
	#endregion

	/// <summary>
	/// Replaces a bullet with instantiateCount copies fanned across deltaAngle degrees centred on
	/// its direction. For 3 copies over 30 degrees, the angles are -15, 0 and 15. A bomb instead
	/// spreads its copies evenly around a random start angle, with speed factor -0.3, for example
	/// 120 degrees apart for 3 copies.
	/// </summary>
	public void CreateBullets(BulletController bullet, int instantiateCount, int deltaAngle)
    {
        bullet.MarkToDestroy(0.0f);
        GameObject go = bullet.gameObject;
        float angle = -deltaAngle*0.5f;
		float angleStep = deltaAngle / (instantiateCount - 1);
		float speedFactor = bullet.speedFactor;
		if (bullet.type == BulletType.Bomb)
		{
			// random direction
			angle = Random.Range(0, 360);
			angleStep = 360 / instantiateCount;
			speedFactor = -0.3f;
		}
		for (int i = 0; i < instantiateCount; i++)
        {
            GameObject nChild = GameObject.Instantiate(go, go.transform.parent);
            nChild.transform.position = go.transform.position;
			Vector3 nAngle = Quaternion.Euler(0, 0, angle) * bullet.direction;
            nChild.GetComponent<BulletController>().Throw(nAngle, speedFactor, 0);
			_allBullets.Add(nChild);
            angle += angleStep;
        }

    }

	/// <summary>
	/// When the active slot reaches zero, the following slots are searched in wrap-around order.
	/// From slot 3, the search checks 0, 1 and 2. The first slot with a nonzero count becomes
	/// active. Negative, unlimited counts never trigger the search.
	/// </summary>
	private void DecreaseBulletCount()
	{
		_bulletsCount[_activeBulletIndex]--;
		GameHudController gameHudController = _menuGame.GetComponent<GameHudController>();
		gameHudController.UpdateBulletValue(_activeBulletIndex, _bulletsCount[_activeBulletIndex], true);
		if (_bulletsCount[_activeBulletIndex] == 0)
		{
			int newIndex = -1;
			for (int i = 1; i < _bulletsCount.Length; i++)
			{
				int index = (_activeBulletIndex + i) % _bulletsCount.Length;
				if (_bulletsCount[index] != 0)
				{
					newIndex = index;
					gameHudController.ActivateButtonBullet(index);
					break;
				}
			}
			_activeBulletIndex = newIndex;
			if (_activeBulletIndex < 0)
			{
				// With no ammo anywhere, the goo pops out and hides. CreateFirstBullet runs with
				// slot -1, so it only clears the old bullet.
				_gooObject.GetComponent<Animator2D>().StartAnimation(false)
					.ScaleTo(1.2f, 0.1f, Easing.easeOut)
					.PerformAction(CreateFirstBullet, 0)
					.ScaleTo(0f, 0.2f, Easing.easeIn)
					.Deactivate(0);
			}
		}
	}

	//Buttons click
	public void StartNewGame()
	{
		Log.Magenta("StartNewGame");
		// playPressed is set before SetGameState, which then builds the level for the current
		// currentLevel.
		DataManager.Instance.playPressed = true;
		SetGameState(GameState.Game);
	}

	public void StartNextLevel()
	{
		// PassLevel has already moved currentLevel on to the next level.
		Log.Magenta("StartNextLevel: " + DataManager.Instance.currentLevel);
		DataManager.Instance.playPressed = true;
		SetGameState(GameState.Game);
	}

	//Using outside
	public void SetGameState(GameState state, float delay = 0f)
	{
		// Disables the help hand until AcceptGameState turns it on again for a Game level.
		AdsManager.Instance.CancelAllAds();
		_gameState = state;
		_helpHandDisabled = true;
		_animateHelpHandTimer = -1f;
		// On the very first level, the mask stays clear and only the menu content is hidden, and
		// the switch follows after 0.5 seconds. Every other change waits the given delay, then
		// fades the mask to opaque over 0.3 seconds and switches behind it.
		if (_gameState == GameState.Game && DataManager.Instance.currentLevel == 0)
		{
			// 1 st run
			_screenMask.GetComponent<Animator2D>()
				.StopAllAnimations().Activate(true).SetColor(Color.clear)
				.StartAnimation(false)
				.Delay(0.2f)
				.PerformAction(SwitchMusic)
				.Delay(0.3f)
				.PerformAction(SwitchGameState);
			_activeMenuController.HideContent();
		}
		else
		{
			_screenMask.GetComponent<Animator2D>()
				.StopAllAnimations().Activate(true).SetColor(Color.clear)
				.StartAnimation(false)
				.Delay(delay)
				.PerformAction(SwitchMusic)
				.FadeTo(1f, 0.3f)
				.PerformAction(SwitchGameState);
		}

		// Outcome screens report ammo use. The event name is the ammo_used key with the count
		// appended, tagged with the 1-based activeLevel.
		if (_gameState == GameState.Pass || _gameState == GameState.Lose)
		{
			AdsManager.Instance.TrackEvent(
				AnalyticsKeys.ammo_used + _ammoUsed.ToString(),
				AnalyticsKeys.Parameters(
					AnalyticsKeys.parameter_key_level_id, DataManager.Instance.activeLevel.ToString()),
				AnalyticsNetwork.ForAnalytics);
		}
	}

	private void SwitchMusic()
	{
		// Runs partway through the transition, using the state that SetGameState has already
		// stored.
		MusicController.Instance.CrossFadeAudioClip(_gameState == GameState.Game ? _gameMusic : _mainMusic, 0.3f);
	}

    public void SwitchGameState()
    {
		if (OnGameResetted != null)
		{
			OnGameResetted();
		}
		if (_bullet != null)
		{
			// Destroy is deferred to the end of the frame, so the old objects still exist while
			// the new level is created below.
			Destroy(_bullet);
		}
		_bullet = null;
		if (_level != null)
		{
			Destroy(_level);
		}
		//remove particles
		foreach (Transform p in _particlesContaner)
		{
			Destroy(p.gameObject);
		}
		// The goo is hidden at scale 0. It comes back for a Game level through
		// OnEnergyPercentChanged or AddExtraBullets.
		_gooObject.GetComponent<Animator2D>()
			.StopAllAnimations()
			.SetScale(0)
			.Activate(false);
		_menuLogo.SetActive(_gameState == GameState.Logo);
		_menuGame.SetActive(_gameState == GameState.Game);
		_menuLose.SetActive(_gameState == GameState.Lose);
		_menuPass.SetActive(_gameState == GameState.Pass);
		_btnShop.GetComponent<BtnShopController>().disabled = _gameState == GameState.Game;
		_btnShop.GetComponent<BtnShopController>().UpdateGemsValue(DataManager.Instance.gemsCount);
		System.Action methodOnFinished = null;
		switch (_gameState)
		{
			case GameState.Logo:
				_activeMenuController = _menuLogo.GetComponent<MenuController>();
				_level = GameObject.Instantiate(_lampsLogoPrefab, _gameLayer.transform);
				break;
			case GameState.Game:
				// Each time a Game level is built, one more try counts toward the skip offer in
				// LoseLevel.
				DataManager.Instance.triesBeforeSkip++;
				_activeMenuController = _menuGame.GetComponent<MenuController>();
				_level = GenerateLevel();
				break;
			case GameState.Lose:
				_activeMenuController = _menuLose.GetComponent<MenuController>();
				_level = Instantiate(_lampsLosePrefab, Vector3.zero, Quaternion.identity, _gameLayer.transform);
				methodOnFinished = ProcessAds;
				break;
			case GameState.Pass:
				_activeMenuController = _menuPass.GetComponent<MenuController>();
				_level = Instantiate(_lampsPassPrefab, Vector3.zero, Quaternion.identity, _gameLayer.transform);
				methodOnFinished = ProcessAds;
				break;
		}
		// Every branch above sets _level, so the lookup assumes _gameState is never None here.
		_levelController = _level.GetComponent<LevelController>();
		// Bullets reset before the menu, so the HUD ammo values are current when ResetContent
		// runs.
		ResetBullets();
		if (_activeMenuController != null)
		{
			_activeMenuController.ResetContent(methodOnFinished);
		}
		// The first level lights up fully at once with no intro. Other screens start dark, fade
		// the mask out, light the lamps in AcceptGameState and scale the level and background in
		// from 1.2 and 1.1. The mask's own deactivation waits 3 seconds, but
		// OnEnergyPercentChanged can remove it sooner.
		if (_gameState == GameState.Game && DataManager.Instance.currentLevel == 0)
		{
			// first run
			_lightIntensity = _lightIntensityTarget = 1.0f;
			_levelController.SwithOnLamps(1, false);
		}
		else
		{
			_lightIntensity = _lightIntensityTarget = 0.0f;
			_screenMask.GetComponent<Animator2D>()
				.StartAnimation(false)
				.FadeTo(0f, 0.3f)
				.PerformAction(AcceptGameState)
				.Delay(3.0f)
				.Deactivate();
			_level.GetComponent<Animator2D>()
				.SetScale(1.2f)
				.StartAnimation(false)
				.ScaleTo(1.0f, 1.5f, Easing.easeOut);
			_background.GetComponent<Animator2D>()
				.SetScale(1.1f)
				.StartAnimation(false)
				.ScaleTo(1.0f, 1.5f, Easing.easeOut);
		}
		UpdateGameLightening();
	}

	/// <summary>
	/// Runs as the Pass or Lose menu's finish callback. The offers are tried in order: rate-us,
	/// free-gems chest, remove-ads, and otherwise an interstitial. Only the chest and remove-ads
	/// popups chain on to ProcessInterstitial when they close.
	/// </summary>
	private void ProcessAds()
	{
		if (_gameState == GameState.Pass)
		{
			((PassMenuController)_activeMenuController).animateGemsBar = true;
		}
		if (DataManager.Instance.suggestRateUs)
		{
			DataManager.Instance.suggestRateUs = false;
			DataManager.Instance.rateUsActivated = true;
			// When the native review request reports success, the banner is hidden; otherwise the
			// in-game rate-us popup is shown.
			if (HMNativeReviewRequest.RequestReview())
			{
				DataManager.Instance.SetBannerActive(false);
			}
			else
			{
				ShowPopup(_popupRateUsPrefab);
			}
		}
		else if (DataManager.Instance.suggestBaitChest
			|| (DataManager.Instance.suggestVideoChest && AdsManager.Instance.IsRewardedAdAvailable("p_open_chest")))
		{
			// Only the video-chest flag is cleared here; the bait-chest flag stays as it is.
			if (!DataManager.Instance.suggestBaitChest)
			{
				DataManager.Instance.suggestVideoChest = false;
			}
			GameObject popup = ShowPopup(_popupFreeGemsPrefab);
			PopupFreeGemsController popupController = popup.GetComponent<PopupFreeGemsController>();
			popupController.rewardValue = RSettings.GetInt("dm.FreeGemsCount");
			popupController.closeCallback = ProcessInterstitial;
		}
		else if (DataManager.Instance.suggestRemoveAds)
		{
			DataManager.Instance.suggestRemoveAds = false;
			GameObject popup = ShowPopup(_popupNoAdsPrefab);
			PopupNoAdsController popupController = popup.GetComponent<PopupNoAdsController>();
			popupController.closeCallback = ProcessInterstitial;
		}
		else
		{
			ProcessInterstitial();
		}
	}

	private void ProcessInterstitial()
	{
		// The p_alert placement is tried first. When StartAdAtPlace returns false for it and popup
		// ads are allowed, the game-over interstitial is tried, and failing that the banner and
		// the corner placement.
		if (!AdsManager.Instance.StartAdAtPlace("p_alert")
			&& !DataManager.Instance.popupAdsDisabled)
		{
			if (!AdsManager.Instance.StartAdAtPlace("p_game_over"))
			{
				AdsManager.Instance.ShowBanner();
				AdsManager.Instance.StartAdAtPlace("p_corner_game_over");
			}
		}
	}

	/// <summary>
	/// Called from the mask fade-out in SwitchGameState. It lights the lamps, plays the outcome
	/// sound and, for Game, schedules the help hand.
	/// </summary>
	public void AcceptGameState()
	{
		if (_levelController != null)
		{
			if (_gameState == GameState.Lose)
			{
				//set last saved level state
				_levelController.SwithOnLamps(levelProgress, true);
			}
			else
			{
				_levelController.SwithOnLamps(1, true);
			}
			PlayGameEffect(GameEffect.LampsSwitchOn);
			switch (_gameState)
			{
				case GameState.Game:
					_animateHelpHandTimer = _animateHandCooldown;
					_helpHandDisabled = false;
					break;
				case GameState.Pass:
					PlayGameEffect(GameEffect.PassLevel);
					break;
				case GameState.Lose:
					PlayGameEffect(GameEffect.LoseLevel);
					break;
			}
		}
	}

	public GameObject GenerateLevel()
	{
		int index = DataManager.Instance.currentLevel;
		// Level 0 keeps the current colour scheme; every later level refreshes it first.
		if (index > 0)
		{
			DataManager.Instance.UpdateActiveColorScheme();
		}
		GameObject level = Instantiate(GetPrefabWithIndex(index), Vector3.zero, Quaternion.identity, _gameLayer.transform);

		// Bonus placeholders are searched in the new level only (a skipped level is still in the
		// scene until the end of the frame) and replaced by runtime prefabs.
		BonusController[] bonuses = level.transform.GetComponentsInChildren<BonusController>();
		int batteryIndex = 0;
		int gemIndex = 0;
		foreach (BonusController bonus in bonuses)
		{
			switch (bonus._type)
			{
				case BonusType.Diamond:
					// Gem ids are the level index and the diamond's order in the level: the third
					// diamond of level 4 is "4:2". The counter also advances for collected gems,
					// so ids stay stable across runs.
					string gemId = index.ToString() + ":" + gemIndex.ToString();
					if (!DataManager.Instance.GemCollected(gemId))
					{
						Transform bTransform = bonus.transform;
						GameObject newBonus = GameObject.Instantiate(_bonusGemPrefab,
								bTransform.position, bTransform.rotation, bTransform.parent);
						newBonus.GetComponent<BonusController>().gemId = gemId;
					}
					Destroy(bonus.gameObject);
					gemIndex++;
					break;
				case BonusType.Battery:
					// Batteries are numbered separately from gems, in the order of the
					// placeholders.
					Transform transform = bonus.transform;
					GameObject battery = Instantiate(_bonusBatteryPrefab,
						transform.position, transform.rotation, transform.parent);
					battery.GetComponent<BonusController>().color = bonus.color;
					battery.GetComponent<BonusController>().index = batteryIndex++;
					Destroy(bonus.gameObject);
					break;
				// Multiplier placeholders are kept, and their effect is added as a child.
				case BonusType.X2:
					Instantiate(_X2EffectPrefab, bonus.transform);
					break;
				case BonusType.X3:
					Instantiate(_X3EffectPrefab, bonus.transform);
					break;
				case BonusType.X4:
					Instantiate(_X4EffectPrefab, bonus.transform);
					break;
				default:
					break;
			}
		}
		//Parameters for gui
		levelProgress = 0.0f;
		_levelPassed = false;
		_continueUsed = false;
		_ammoUsed = 0;
		DataManager.Instance.playsCount++;
		// activeLevel is 1-based and is what analytics reports.
		DataManager.Instance.activeLevel = DataManager.Instance.currentLevel + 1;

		//Track a custom event
		AdsManager.Instance.TrackEvent(
			AnalyticsKeys.level_started,
			AnalyticsKeys.Parameters(
				AnalyticsKeys.parameter_key_level_id, DataManager.Instance.activeLevel.ToString()),
			AnalyticsNetwork.ForAnalytics);

		return level;
	}

	/// <summary>
	/// Within the list, the index maps directly to a prefab path. Past the end, play cycles through
	/// all levels except the first ten, reshuffled for each segment. With 30 entries, index 35 is
	/// offset 5, in segment 5 / 20 = 0, and picks shuffled entry 5. Index 50 is offset 20, in
	/// segment 1, which builds a new order and picks entry 0. The list must hold more than ten
	/// entries for the segment division.
	/// </summary>
	private GameObject GetPrefabWithIndex(int index)
	{
		if (index < levelsList.Length)
		{
			return Resources.Load(levelsList[index]) as GameObject;
		}
		else
		{
			index -= levelsList.Length;
			int segmentIndex = index / (levelsList.Length - 10);
			if (shufledSeed != segmentIndex || shufledList == null)
			{
				// get a new randomized list
				shufledSeed = segmentIndex;
				// remove first 10 lvls
				shufledList = new List<string>(levelsList);
				shufledList.RemoveRange(0, 10);
				// Fisher-Yates shuffle seeded with the segment index, so a segment always gets the
				// same order. The global seed is saved and restored so other random draws carry on
				// unchanged.
				int seed = UnityEngine.Random.seed;
				UnityEngine.Random.seed = segmentIndex;
				for (int i = 0; i < shufledList.Count; i++)
				{
					int index2 = UnityEngine.Random.Range(i, shufledList.Count);
					string tmp = shufledList[i];
					shufledList[i] = shufledList[index2];
					shufledList[index2] = tmp;
				}
				UnityEngine.Random.seed = seed;
			}
			Log.Magenta("GetPrefabWithIndex: " + shufledList[index % shufledList.Count]);
			return Resources.Load(shufledList[index % shufledList.Count]) as GameObject;
		}
	}

	public void PassLevel()
	{
		// _levelPassed blocks repeated passes, and also a loss, until GenerateLevel clears it.
		if (_levelPassed)
		{
			return;
		}
		Log.Green("PassLevel");
		_levelPassed = true;
		// currentLevel moves on before the Pass screen, while activeLevel still names the finished
		// level for analytics.
		DataManager.Instance.currentLevel++;
		DataManager.Instance.currentScore++;
		// Every tenth point of score pays gems, for example at scores 10, 20 and 30.
		if (DataManager.Instance.currentScore % 10 == 0)
		{
			DataManager.Instance.IncreaseGemsCountBy(RSettings.GetInt("dm.PassLevelsReward"), false);
		}
		levelProgress = 1;
		RemoveCurrentGooLine();
		_gooObject.transform.position = _gooPosition;
		_gooDisabled = false;
		DataManager.Instance.triesBeforeSkip = 0;
		SetGameState(GameState.Pass, 1);

		//Track a custom event
		AdsManager.Instance.TrackEvent(
			AnalyticsKeys.level_finished,
			AnalyticsKeys.Parameters(
				AnalyticsKeys.parameter_key_level_id, DataManager.Instance.activeLevel.ToString()),
			AnalyticsNetwork.ForAnalytics);
	}

	public void SkipLevel()
	{
		// Advances the level with no score, reward or pass analytics.
		DataManager.Instance.currentLevel++;
		SetGameState(GameState.Game);
	}

	private void LoseLevel()
	{
		if (_levelPassed)
		{
			return;
		}
		Log.Green("LoseLevel");
		Log.Green("_energyPercent: " + _energyPercent);
		// While a continue is still available, the continue popup opens. The popup blocks Update,
		// so this is not re-entered every frame.
		if (_continueUsed)
		{
			// game over
			levelProgress = _energyPercent;
			RemoveCurrentGooLine();
			_gooObject.transform.position = _gooPosition;
			_gooDisabled = false;

			// Once enough tries pile up, the skip popup replaces the Lose screen; ShowPopupSkip
			// resets the counter.
			if (DataManager.Instance.triesBeforeSkip >= RSettings.GetInt("dm.FailsToSkipLevel"))
			{
				ShowPopupSkip();
			}
			else
			{
				SetGameState(GameState.Lose, 0.5f);

				//Track a custom event
				AdsManager.Instance.TrackEvent(
					AnalyticsKeys.level_failed,
					AnalyticsKeys.Parameters(
						AnalyticsKeys.parameter_key_level_id, DataManager.Instance.activeLevel.ToString()),
					AnalyticsNetwork.ForAnalytics);
			}
		}
		else
		{
			_continueUsed = true;
			ShowPopupContinue();
		}
	}

	/// <summary>
	/// Outside Game, all slots stay empty. Levels 0 to 2 each give one unlimited slot (1, 2 and
	/// then 3). Later levels use stored counts plus subscription bonuses. The first nonzero slot
	/// becomes active: counts [0,4,2,0] select slot 1.
	/// </summary>
	private void ResetBullets()
	{
		for (int i = 0; i < _bulletsCount.Length; i++)
		{
			_bulletsCount[i] = 0;
		}
		if (_gameState != GameState.Game)
		{
			return;
		}
		switch (DataManager.Instance.currentLevel)
		{
			case 0:
				_bulletsCount[1] = -1;
				break;
			case 1:
				_bulletsCount[2] = -1;
				break;
			case 2:
				_bulletsCount[3] = -1;
				break;
			default:
				for (int i = 0; i < _bulletsCount.Length; i++)
				{
					_bulletsCount[i] = DataManager.Instance.Bullets(i);
					if (DataManager.Instance.subscriptionActive)
					{
						_bulletsCount[i] += DataManager.Instance.BonusBullets(i);
					}
				}
				break;
		}
		_activeBulletIndex = -1;
		GameHudController gameHudController = _menuGame.GetComponent<GameHudController>();
		for (int i = 0; i < _bulletsCount.Length; i++)
		{
			gameHudController.UpdateBulletValue(i, _bulletsCount[i], false);
			if (_activeBulletIndex < 0
				&& _bulletsCount[i] != 0)
			{
				_activeBulletIndex = i;
			}
		}
	}

	/// <summary>
	/// Runs as an animation action. On the first level, it also starts the help hand immediately.
	/// </summary>
	private void CreateFirstBullet()
	{
		CreateBullet(_activeBulletIndex);
		if (_gameState == GameState.Game && DataManager.Instance.currentLevel == 0)
		{
			_animateHelpHandTimer = 0f;
			_helpHandDisabled = false;
		}
	}

	#region HelpHand
	/// <summary>
	/// Shows a press-and-drag-down gesture from the hand's home position, moving 1.6 units down
	/// over 1 second.
	/// </summary>
	private void AnimateHelpHand()
	{
		_helpHand.GetComponent<Animator2D>()
			.StopAllAnimations()
			.SetPosition(_helpHandPosition)
			.SetScale(1)
			.SetOpacity(0)
			.Activate(true)
			.StartAnimation(false)
			.FadeTo(1f, 0.5f)
			.Delay(0.2f)
			.ScaleTo(0.8f, 0.2f)
			.MoveBy(Vector3.down * 1.6f, 1f, Easing.easeOut)
			.ScaleTo(1f, 0.1f)
			.Delay(0.2f)
			.FadeTo(0f, 0.2f)
			.Deactivate(0);
	}

	private void HideHelpHand(bool animated = true)
	{
		// hide helphand
		_animateHelpHandTimer = -1f;
		if (_helpHand.activeSelf)
		{
			if (animated)
			{
				_helpHand.GetComponent<Animator2D>()
					.StopAllAnimations()
					.StartAnimation(false)
					.FadeTo(0f, 0.2f)
					.Deactivate(0);
			}
			else
			{
				_helpHand.GetComponent<Animator2D>()
					.StopAllAnimations()
					.Activate(false);
			}
		}
	}
	#endregion

	private void OnEnergyPercentChanged(float value, bool animated)
	{
		// Kept so that a final loss can record it as levelProgress.
		_energyPercent = value;
		// Zero energy brings in the goo and loads the first bullet during Game, animates the menu
		// content and removes the mask, which lets Update accept input.
		if (value == 0)
		{
			//active badge
			if (_gameState == GameState.Game)
			{
				_gooObject.GetComponent<Animator2D>()
					.Activate(true)
					.StartAnimation(false)
					.ScaleTo(1.2f, 0.2f, Easing.easeOut)
					.PerformAction(CreateFirstBullet, 0)
					.ScaleTo(1f, 0.1f, Easing.easeIn);
			}
			// animate content
			if (animated && _activeMenuController != null)
			{
				_activeMenuController.AnimateContent();
			}
			//remove mask
			_screenMask.GetComponent<Animator2D>()
				.StopAllAnimations()
				.Activate(false);
		}
	}

	/// <summary>
	/// Pays out pending subscription days: 3 days with a setting of 10 shows a 30-gem reward popup.
	/// Returns whether a popup was opened.
	/// </summary>
	public bool ProcessRewardGems()
	{
		//reward gems
		int reward = DataManager.Instance.rewardedDays;
		if (reward > 0)
		{
			DataManager.Instance.CollectReward(reward);
			int gemsCount = reward * RSettings.GetInt("dm.SubscriptionGems");
			ShowPopupReward(gemsCount);

			return true;
		}
		return false;
	}

	#region BackgroundColor
	private void OnLightingPercentChanged(float value, bool animated)
	{
		_lightIntensityTarget = value;
		// Animated changes are left for Update to ease; others apply at once.
		if (!animated)
		{
			_lightIntensity = _lightIntensityTarget;
			UpdateGameLightening();
		}
	}

	/// <summary>
	/// Shadow alpha is maxShadowLevel × (1 − intensity), and obstacles are tinted by 1 −
	/// maxShadowLevel + intensity × maxShadowLevel. With 0.6 and intensity 0.5, the alpha is 0.3
	/// and the tint factor 0.7. The tint ranges from 0.4 when dark to 1 when fully lit.
	/// </summary>
	private void UpdateGameLightening()
	{
		Color c = Color.black;
		c.a = maxShadowLevel * (1f - _lightIntensity);
		gameShadowRenderer.color = c;

		if (_levelController != null)
		{
			float t = (1f - maxShadowLevel + _lightIntensity * maxShadowLevel);
			c = DataManager.Instance.activeColorScheme.subColor * t;
			c.a = 1f;
			if (OnObstaclesColorChanged != null)
			{
				OnObstaclesColorChanged(c);
			}
		}
	}
	#endregion

	private void ShakeGame(Vector2 direction, bool highlight)
	{
		Animator2D animator = _mainCamera.gameObject.GetComponent<Animator2D>();
		// The camera moves opposite to the impact. A zero direction gives a four-step shake with a
		// heavy haptic; any other direction gives a single nudge with a light one.
		direction *= -1f;
		if (direction == Vector2.zero)
		{
			// A shake already in progress is not restarted, but the haptic still fires.
			if (!animator.IsAnimating())
			{
				animator
					.StopAllAnimations()
					.SetPosition(Vector2.up * 0.1f)
					.StartAnimation(false)
					.MoveTo(Vector2.right * 0.1f, 0.05f)
					.MoveTo(Vector2.left * 0.1f, 0.05f)
					.MoveTo(Vector2.down * 0.1f, 0.05f)
					.MoveTo(Vector2.zero, 0.05f);
			}
			if (DataManager.Instance.vibroOn
				&& TapticManager.IsSupport())
			{
				TapticManager.Impact(TapticImpact.Heavy);
			}
		}
		else
		{
			if (!animator.IsAnimating())
			{
				animator
					.StopAllAnimations()
					.SetPosition(direction * 0.1f)
					.StartAnimation(false)
					.MoveTo(Vector2.zero, 0.05f);
			}
			if (DataManager.Instance.vibroOn
				&& TapticManager.IsSupport())
			{
				TapticManager.Impact(TapticImpact.Light);
			}
		}
		if (highlight)
		{
			// The highlight brightens at once by up to 0.3; Update then eases the light back
			// toward its target.
			_lightIntensity = Mathf.Clamp01(_lightIntensity + 0.3f);
		}
	}

	private void OnLampStateChanged(LampController.LampState state)
	{
		// Only a lamp breaking plays a sound here.
		if (state == LampController.LampState.Broken)
		{
			PlayGameEffect(GameEffect.LampBreak);
		}
	}

	#region Loading screen
	public bool loadingScreenVisible
	{
		get
		{
			return _loadingScreen.activeSelf;
		}
	}

	private void OnStoreProcessing(bool value)
	{
		// The loading screen tracks store processing.
		_loadingScreen.SetActive(value);
	}
	#endregion

	#region Bullets
	/// <summary>
	/// Always clears the current bullet first. A new one is built only for a valid slot with a
	/// nonzero count, so slot -1 just leaves the goo empty. Bullets start at scale 0.
	/// </summary>
	private void CreateBullet(int index)
	{
		Log.Black("CreateBullet: " + index);
		// remove current bullet
		if (_bullet != null)
		{
			Destroy(_bullet);
			_bullet = null;
		}
		// create new bullet
		if (index >= 0 && _bulletsCount[index] != 0)
		{
			_bullet = GameObject.Instantiate(_bulletPrefabs[index],
				_gooObject.transform.position, Quaternion.identity, _gooObject.transform);
			if (index == 0)
			{
				_bullet.GetComponent<PistolController>().scale = 0;
				// Created at the goo's position, then moved to the goo's parent, so the pistol
				// stays put while the goo is dragged.
				_bullet.transform.parent = _gooObject.transform.parent;
			}
			else
			{
				foreach (Transform bulletNode in _bullet.transform)
				{
					bulletNode.GetComponent<BulletController>().scale = 0;
				}
			}
		}
	}

	private Vector3 mouseScreenPosition
	{
		get
		{
			Vector3 pos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
			// z is zeroed so the point compares directly with the 2D goo positions.
			pos.z = 0;
			return pos;
		}
	}
    #endregion

    #region GooLine
    private void StartNewGooLine(Vector3 startPos, Color color)
	{
		// The drag is measured from where the finger pressed, not from the goo centre.
		_initTouchPos = startPos;
		_lastTouchPos = _initTouchPos;
		GameObject goLine = Instantiate(_gooLinePrefab, _gooLinesContainer);
		goLine.transform.localPosition = _gooPosition;
		_curentGooLineController = goLine.GetComponent<GooLineController>();
		_curentGooLineController.color = color;
		_curentGooLineController.gooPool = _gooPool;
		// A new line starts with the pistol unarmed.
		_gunShotActive = false;
		_gunShotDelay = 0f;
	}

	private void UpdateCurrentGooLine()
	{
		Vector3 touchPos = mouseScreenPosition;
		if (_curentGooLineController == null || touchPos == _lastTouchPos)
		{
			return;
		}
		HideHelpHand();
		// Touch movement is smoothed by moving halfway toward the finger on each frame.
		_lastTouchPos = Vector3.Lerp(_lastTouchPos, touchPos, 0.5f);
		Vector3 brushEndPos = _gooPosition + _lastTouchPos - _initTouchPos;
		// DrawLine returns the end point it actually drew, and the goo is placed there rather than
		// at the raw finger offset.
		brushEndPos = _curentGooLineController.DrawLine(_gooPosition, 1f, brushEndPos, 1f, true);
		_gooObject.transform.position = brushEndPos;

		Vector3 delta = _gooPosition - brushEndPos;
		// Vector2.Angle is unsigned, so it is negated when the pull points right. The bullet then
		// faces along the pull vector.
		float angle = Vector2.Angle(Vector2.up, new Vector2(delta.x, delta.y));
		if (delta.x > 0)
		{
			angle *= -1f;
		}
		float distance = delta.magnitude;
		bool shouldActvateBullet = distance >= 1;
		if (shouldActvateBullet)
		{
			// With maxDistance 3, a stretch of 2 gives a speed factor of (2 − 1) / (3 − 1) = 0.5.
			bulletSpeedFactor = (distance - 1f) / (_curentGooLineController.maxDistance - 1f);
			bulletThrowDirection = delta.normalized;
		}
		else
		{
			// Below distance 1 the bullet only partly turns, in proportion to the stretch, and no
			// throw direction is set.
			angle *= distance;
			bulletThrowDirection = Vector3.zero;
		}
		if (_activeBulletIndex == 0)
		{
			// calculate delay for shotgun
			if (distance < _curentGooLineController.maxDistance * 0.9f)
			{
				_gunShotActive = false;
				_gunShotDelay = 0f;
			}
			else if (!_gunShotActive)
			{
				_gunShotActive = true;
				_gunShotDelay = -1f;
			}
		}
		_bullet.transform.eulerAngles = new Vector3(0f, 0f, angle);
	}

	private void RemoveCurrentGooLine()
	{
		if (_curentGooLineController != null)
		{
			Destroy(_curentGooLineController.gameObject);
			_curentGooLineController = null;
		}
	}
	#endregion

	#region Popups
	public bool isTopPopup(GameObject popup)
	{
		// True only for the popup currently on top, never for a saved one.
		return popup != null && popup == _popup;
	}

    public bool popupVisible
    {
        get
        {
            return _popup != null;
        }
    }

    private GameObject ShowPopup(GameObject popupPrefab, RectTransform parent = null)
    {
		AdsManager.Instance.CancelAllAds();
		// The visible popup is hidden and saved so it can return when the new one closes.
		if (popupVisible)
        {
            // save current popup
            if (_popupSaved != null)
            {
                Destroy(_popupSaved);
            }
            _popupSaved = _popup;
            _popupSaved.SetActive(false);
        }
		Log.Magenta("ShowPopup: " + popupPrefab.name);
        _popup = Instantiate(popupPrefab, parent != null ? parent : _popupContanerTransform);
		// The shop button stays disabled while any popup is up.
		_btnShop.GetComponent<BtnShopController>().disabled = true;
        PlayGameEffect(GameEffect.PopupOn);
		return _popup;
    }

    public void PopupWillClose()
    {
		Log.Magenta("PopupWillClose: " + _popup.name);
		// Restores a saved popup if there is one. The shop button re-enables only when no popup
		// remains and play is not in progress.
		_popup = null;
        if (_popupSaved != null)
        {
            _popup = _popupSaved;
            _popup.SetActive(true);
            _popupSaved = null;
        }
		_btnShop.GetComponent<BtnShopController>().disabled = popupVisible || _gameState == GameState.Game;
		PlayGameEffect(GameEffect.PopupOff);
		if (_gameState == GameState.None)
		{
			// load next screen
			_gameState = GameState.Logo;
			SwitchGameState();
		}
    }
	#endregion

	public void ShowPopupContinue()
	{
		GameObject popup = ShowPopup(_popupContinuePrefab);
		// Random.Range with int bounds excludes the upper bound, so the pick covers the first
		// three, or four, BulletType values.
		BulletType type = (BulletType)UnityEngine.Random.Range(0,
			DataManager.Instance.bonusPistolsAvailable ? 4 : 3);
		PopupContinueController popupOptions = popup.GetComponent<PopupContinueController>();
		popupOptions.bulletType = type;
		switch (type)
		{
			case BulletType.Ball:
				popupOptions.bulletsCount = DataManager.Instance.BonusBullets(1);
				popupOptions.gemsCost = DataManager.Instance.BonusBulletsCost(1);
				break;
			case BulletType.Shuriken:
				popupOptions.bulletsCount = DataManager.Instance.BonusBullets(2);
				popupOptions.gemsCost = DataManager.Instance.BonusBulletsCost(2);
				break;
			case BulletType.Bomb:
				popupOptions.bulletsCount = DataManager.Instance.BonusBullets(3);
				popupOptions.gemsCost = DataManager.Instance.BonusBulletsCost(3);
				break;
			case BulletType.Bullet:
				popupOptions.bulletsCount = DataManager.Instance.BonusBullets(0);
				popupOptions.gemsCost = DataManager.Instance.BonusBulletsCost(0);
				break;
		}
	}

	public void ShowPopupSkip()
	{
		// Offering the skip resets the try counter, so the next offer needs a full run of failures
		// again.
		DataManager.Instance.triesBeforeSkip = 0;
		GameObject popup = ShowPopup(_popupSkipPrefab);
		PopupSkipController popupOptions = popup.GetComponent<PopupSkipController>();
		popupOptions.gemsCost = RSettings.GetInt("dm.SkipLevelCost");
	}

	public void BtnRemoveAdsPressed()
	{
		DataManager.Instance.PurchaseProduct(DataManager.RemoveAdsProduct);
	}

	public void ShowPopupSettings()
	{
		ShowPopup(_popupSettingsPrefab);
	}

	public void ShowPopupShop()
	{
		ShowPopup(_popupShopPrefab);

		//Track a custom event
		AdsManager.Instance.TrackEvent(
			AnalyticsKeys.shop_opened,
			null,
			AnalyticsNetwork.ForAnalytics);
	}

	public void ShowSubscription(bool oneButton = false)
	{
		// Parented under the canvas content instead of the popup container.
		GameObject popup = ShowPopup(_popupSubscriptionPrefab, _canvasContentTransform);
		popup.GetComponent<SubscriptionController>().isOneButtonOffer = oneButton;
	}

	public void ShowPopupTryGun(int cost)
	{
		GameObject popup = ShowPopup(_popupTryGunPrefab);
		PopupTryGunController popupOptions = popup.GetComponent<PopupTryGunController>();
		popupOptions.gemsCost = cost;
		popupOptions.bulletsCount = 18;
	}

	public void ShowPopupReward(int rewardValue)
	{
		GameObject popup = ShowPopup(_popupRewardPrefab);
		PopupRewardController popupOptions = popup.GetComponent<PopupRewardController>();
		popupOptions.rewardValue = rewardValue;
	}

	public void AddExtraBullets(BulletType bulletType, int bulletsCount)
	{
		if (bulletsCount == 0)
		{
			// nothing to do
			return;
		}
		HideHelpHand(false);
		_animateHelpHandTimer = _animateHandCooldown;
		// The type maps to slot (type + 1) modulo 4, so a type whose value is 3 lands in slot 0,
		// the pistol slot.
		int index = ((int)bulletType + 1) % _bulletsCount.Length;
		_bulletsCount[index] += bulletsCount;
		GameHudController gameHudController = _menuGame.GetComponent<GameHudController>();
		gameHudController.UpdateBulletValue(index, _bulletsCount[index], true);
		// Worked out before the active slot changes: when a non-pistol slot is loaded and pistols
		// are added, the pistol becomes active and is built at once.
		bool needToCreate = _activeBulletIndex > 0
			&& bulletType == BulletType.Bullet;

		// With no slot active, the goo pops back in and CreateFirstBullet loads the new slot after
		// the first scale step.
		if (_activeBulletIndex < 0)
		{
			//active badge
			_gooObject.GetComponent<Animator2D>()
				.StopAllAnimations()
				.Activate(true)
				.StartAnimation(false)
				.ScaleTo(1.2f, 0.2f, Easing.easeOut)
				.PerformAction(CreateFirstBullet, 0)
				.ScaleTo(1f, 0.1f, Easing.easeIn);
		}

		if (_activeBulletIndex < 0
			|| bulletType == BulletType.Bullet)
		{
			//set current as active
			_activeBulletIndex = index;
			gameHudController.ActivateButtonBullet(_activeBulletIndex);
		}
		if (needToCreate)
		{
			CreateBullet(_activeBulletIndex);
		}
	}
	#region GenerateGem
	public void GenerateGem(Vector3 bonusGemPosition)
	{
		GameObject[] gems = { GameObject.Instantiate(_gemBigPrefab, _canvasTransform) };
		gems[0].transform.localScale = Vector3.one;
		// Converts a world point to canvas-local coordinates with the canvas centre as origin. On
		// a 1080×1920 canvas, viewport (0.5, 0.75) maps to (540, 1440) minus (540, 960), which is
		// (0, 480).
		Vector2 half = new Vector2(_canvasTransform.sizeDelta.x * 0.5f, _canvasTransform.sizeDelta.y * 0.5f);
		Vector2 dest = Camera.main.WorldToViewportPoint(bonusGemPosition);
		Vector2 dest2 = new Vector2(dest.x * _canvasTransform.sizeDelta.x, dest.y * _canvasTransform.sizeDelta.y);
		Vector2 gemPosition = dest2 - half;
		Log.Red("gemPosition: " + gemPosition);
		gems[0].GetComponent<RectTransform>().localPosition = gemPosition;
		popupContanerController.AnimateGems(gems, 1, 0.3f, true);
	}
    #endregion

    #region Audio_effects
    public void PlayGameEffect(GameEffect effect)
    {
        switch (effect)
        {
            case GameEffect.ButtonPress:
                SoundController.Instance.PlayAudioClip(buttonPressEffect);
                break;
            case GameEffect.PassLevel:
                SoundController.Instance.PlayAudioClip(passLevelEffect);
                break;
            case GameEffect.LoseLevel:
                SoundController.Instance.PlayAudioClip(loseLevelEffect);
                break;
            case GameEffect.PopupOn:
                SoundController.Instance.PlayAudioClip(popupEffect, volume: 1f, pitch: 2f);
                break;
            case GameEffect.PopupOff:
                SoundController.Instance.PlayAudioClip(popupEffect, volume: 0.5f, pitch: 1.5f);
                break;
            case GameEffect.GemAdded:
                SoundController.Instance.PlayAudioClip(gemAddedEffect, pitch: 1.5f);
                break;
            case GameEffect.LampBreak:
                if (lampBreakEffectCooldown <= 0)
                {
                    // Further lamp breaks within 0.05 seconds are silent.
                    lampBreakEffectCooldown = 0.05f;
                    SoundController.Instance.PlayAudioClip(lampBreakEffect, Random.Range(0.8f, 1), Random.Range(0.8f, 1.2f));
                }
                break;
            case GameEffect.BulletBounceScreen:
                SoundController.Instance.PlayAudioClip(bulletBounceScreenEffect, 0.4f, Random.Range(0.9f, 1.1f));
                break;
            case GameEffect.BulletBounceMetal:
                SoundController.Instance.PlayAudioClip(bulletBounceMetalEffect, 0.4f, Random.Range(0.9f, 1.1f));
                break;
            case GameEffect.PickupGem:
                SoundController.Instance.PlayAudioClip(pickupGemEffect);
                break;
            case GameEffect.LampsSwitchOn:
                SoundController.Instance.PlayAudioClip(lampsSwitchOnEffect_0);
				// The second switch-on clip follows 0.3 seconds later through this object's
				// animator. Restarting it cancels any second part still pending.
				GetComponent<Animator2D>()
					.StopAllAnimations()
					.StartAnimation(false)
					.PerformAction(PlayLampsOnSecondPart, 0.3f);
                break;
            case GameEffect.LampBlink:
                SoundController.Instance.PlayAudioClip(lampBlinkEffect, 0.2f, Random.Range(0.8f, 1.2f));
                break;
            case GameEffect.LampSwitchOff:
                SoundController.Instance.PlayAudioClip(lampSwitchOffEffect, 1.5f);
                break;
            case GameEffect.BallChoice:
                SoundController.Instance.PlayAudioClip(ballChoiceEffect);
                break;
            case GameEffect.ShurikenChoice:
                SoundController.Instance.PlayAudioClip(shurikenChoiceEffect);
                break;
            case GameEffect.BombExplosion:
                SoundController.Instance.PlayAudioClip(bombExplosionEffect);
                break;
            case GameEffect.BombChoice:
                SoundController.Instance.PlayAudioClip(bombChoiceEffect);
                break;
            case GameEffect.PistolsChoice:
                SoundController.Instance.PlayAudioClip(pistolsChoiceEffect, 0.8f);
                break;
			case GameEffect.PistolsShot:
				SoundController.Instance.PlayAudioClip(pistolsShotEffect, 0.7f);
				break;
		}
	}

	private void PlayLampsOnSecondPart()
	{
		SoundController.Instance.PlayAudioClip(lampsSwitchOnEffect_1, 0.7f);
	}
	#endregion

    #region Particles_effects
	public void AddLampBreakeEffect(Transform lTransform, PolygonCollider2D collider = null)
	{
		// Effects appear only for colliders with at least one path. Every particle helper places
		// effects at z −3 under _particlesContaner, which SwitchGameState clears.
		if (collider != null && collider.pathCount > 0)
		{
			Vector3 vector = new Vector3(lTransform.position.x, lTransform.position.y, -3);
			GameObject effect = Instantiate(_breakeEffectPrefab, vector, Quaternion.identity, _particlesContaner);
			effect.transform.localScale = lTransform.localScale;
			effect.GetComponent<BreakeEffectController>().StartFromCollider(collider);
		}
    }

    public void AddSparklesEffect(Vector2 hitPosition)
    {
        Vector3 hitVector = new Vector3(hitPosition.x, hitPosition.y, -3);
        GameObject effect = Instantiate(_sparklesEffectPrefab, hitVector, Quaternion.identity, _particlesContaner);
        effect.transform.localScale = Vector3.one * Random.Range(0.5f, 1);
        effect.transform.eulerAngles = new Vector3(0, 0, Random.Range(0, 360));
    }

    public void AddParticlesEffect(GameObject prefab, Vector3 position, float rotation = 0)
    {
        Vector3 vector = new Vector3(position.x, position.y, -3);
        Instantiate(prefab, vector, Quaternion.Euler(0, 0, rotation), _particlesContaner);
    }

	public void AddParticlesEffect(GameObject effect)
	{
		// Moving an existing effect under the particles container means it is destroyed on the
		// next state switch.
		effect.transform.SetParent(_particlesContaner);
	}
    #endregion
}
