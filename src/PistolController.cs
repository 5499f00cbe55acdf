/*
 * Grows a pistol to full size, fires shots from it, and when told to go shrinks it away and
 * destroys it.
 */
using UnityEngine;

public class PistolController : MonoBehaviour
{
	[SerializeField]
	private GameObject _shotPrefab = null;
	private bool _removing = false;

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

	// Throws a shot from the pistol and returns it.
	public GameObject DoShot(Vector2 direction)
	{
		GameObject shot = Instantiate(_shotPrefab, transform.position, Quaternion.identity, null);
		shot.GetComponent<BulletController>().Throw(direction, 1f, 0);
		return shot;
	}

	public void HideAndRemove()
	{
		_removing = true;
	}

	private void Update()
	{
		// At five units a second, growing from 0 to 1 or shrinking from 1 to 0 takes 0.2 seconds.
		scale = Mathf.MoveTowards(scale, _removing ? 0f : 1f, Time.deltaTime * 5f);
		if (_removing && scale == 0f)
		{
			Destroy(gameObject);
		}
	}
}
