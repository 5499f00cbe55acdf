/*
 * Adds up frame time until _duration seconds pass, then deactivates its object, which stops its
 * Update, and raises OnFinished.
 */
using UnityEngine;

public class SplashScreenController : MonoBehaviour
{
	public static event System.Action OnFinished;

	[SerializeField]
	private float _duration = 2f;
	private float _timer = 0f;

	private void Update()
	{
		_timer += Time.deltaTime;
		if (_timer >= _duration)
		{
			Debug.Log("Splash screen finished");
			gameObject.SetActive(false);
			if (OnFinished != null)
			{
				OnFinished();
			}
		}
	}
}
