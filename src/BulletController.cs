/*
 * Moves a thrown bullet by hand each frame, with no physics engine: after its staggered start,
 * gravity bends the velocity, each edge reflects only the matching velocity component, and the
 * bullet is destroyed more than one unit below the bottom. Lamps and bonuses are found by distance
 * every frame. A bomb's first lamp hit asks GameController for explosion bullets, and each bonus
 * is touched once per bullet. Thrown bullets listen for GameController's reset and destroy
 * themselves on it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ball, shuriken, bomb or pistol shot: held on the launcher until thrown, then flies under
/// gravity, bounces off the screen's sides and top, breaks the lamps it touches and goes below
/// the screen.
/// </summary>
public class BulletController : MonoBehaviour
{
	public static event System.Action<Vector2, bool> OnBulletCollided;

	public BulletType type;
	[HideInInspector]
	public float speedFactor = 0f;
	[HideInInspector]
	public Vector2 direction = Vector2.up;
	[SerializeField]
	private float _speed = 10f;
	[SerializeField]
	private float _gravity = 10f;
	[SerializeField]
	private float _touchDistance = 0.6f;
	[SerializeField]
	private int _explosionCount = 6;
	private bool _thrown = false;
	private bool _exploded = false;
	private float _startDelay = 0f;
	private Vector2 _velocity = Vector2.zero;
	private List<BonusController> _touchedBonuses = null;

	public float scale
	{
		get
		{
			return transform.localScale.x;
		}
		set
		{
			transform.localScale = Vector3.one * value;
		}
	}

	private void OnDestroy()
	{
		// Unsubscribing here keeps the static reset event from calling a destroyed bullet.
		GameController.OnGameResetted -= OnGameResetted;
	}

	// Faster with speedFactor; index, its place among the bullets thrown together, staggers the start.
	public void Throw(Vector2 direction, float speedFactor, int index)
	{
		this.direction = direction;
		this.speedFactor = speedFactor;
		transform.parent = null;
		_thrown = true;
		// Staggers the start: index 0 moves at once and index 3 after 0.15 s.
		_startDelay = index * 0.05f;
		// For example, a speedFactor of 0.5 gives 10 × 1.5 = 15 units per second along the
		// direction.
		_velocity = direction.normalized * _speed * (1f + speedFactor);
		// A copy keeps the multipliers its source went through, in a list of its own.
		_touchedBonuses = _touchedBonuses == null ? new List<BonusController>() : new List<BonusController>(_touchedBonuses);
		GameController.OnGameResetted -= OnGameResetted;
		// Removing before adding keeps a bullet thrown again from subscribing twice.
		GameController.OnGameResetted += OnGameResetted;
	}

	public void MarkToDestroy(float delay)
	{
		Destroy(gameObject, delay);
	}

	private void OnGameResetted()
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		if (scale < 1f)
		{
			// Bullets grow back to full size at 5 per second, held or thrown, so a bullet from
			// scale 0 takes 0.2 s.
			scale = Mathf.MoveTowards(scale, 1f, Time.deltaTime * 5f);
		}
		if (!_thrown)
		{
			return;
		}
		if (_startDelay > 0f)
		{
			_startDelay -= Time.deltaTime;
			return;
		}
		_velocity.y -= _gravity * Time.deltaTime;
		Vector3 position = transform.position + (Vector3)(_velocity * Time.deltaTime);
		transform.position = position;
		direction = _velocity.normalized;

		Camera camera = Camera.main;
		Vector3 min = camera.ScreenToWorldPoint(Vector3.zero);
		Vector3 max = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight));
		// The sign test flips the velocity once per exit, so a bullet still past the edge on the
		// next frame is not sent back out.
		if (position.x < min.x && _velocity.x < 0f)
		{
			Bounce(new Vector2(1f, 0f), ref _velocity.x);
		}
		else if (position.x > max.x && _velocity.x > 0f)
		{
			Bounce(new Vector2(-1f, 0f), ref _velocity.x);
		}
		if (position.y > max.y && _velocity.y > 0f)
		{
			Bounce(new Vector2(0f, -1f), ref _velocity.y);
		}
		// There is no bounce at the bottom; a bullet that falls one unit below the screen is
		// removed.
		if (position.y < min.y - 1f)
		{
			Destroy(gameObject);
			return;
		}

		foreach (LampController lamp in FindObjectsOfType<LampController>())
		{
			if (lamp.state == LampController.LampState.On
				&& (lamp.transform.position - position).magnitude <= _touchDistance)
			{
				lamp.Hit();
				if (OnBulletCollided != null)
				{
					OnBulletCollided(direction, true);
				}
				if (type == BulletType.Bomb && !_exploded)
				{
					_exploded = true;
					GameController.Instance.PlayGameEffect(GameEffect.BombExplosion);
					// A bomb explodes only once; returning here skips the remaining lamps and all
					// bonuses for this frame.
					GameController.Instance.CreateBullets(this, _explosionCount, 0);
					return;
				}
			}
		}
		foreach (BonusController bonus in FindObjectsOfType<BonusController>())
		{
			// The touched list is created in Throw, and Update returns before this point for
			// bullets that have not been thrown.
			if (!_touchedBonuses.Contains(bonus)
				&& (bonus.transform.position - position).magnitude <= _touchDistance)
			{
				_touchedBonuses.Add(bonus);
				bonus.Touch(this);
			}
		}
	}

	private void Bounce(Vector2 normal, ref float speed)
	{
		// The component is flipped through ref, so the caller's velocity field itself changes.
		speed = -speed;
		GameController.Instance.PlayGameEffect(GameEffect.BulletBounceScreen);
		GameController.Instance.AddSparklesEffect(transform.position);
		if (OnBulletCollided != null)
		{
			OnBulletCollided(normal, false);
		}
	}
}
