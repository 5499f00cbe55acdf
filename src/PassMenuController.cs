using UnityEngine;

public class PassMenuController : MenuController
{
	[SerializeField]
	private Transform _gemsBar = null;
	[HideInInspector]
	public bool animateGemsBar = false;

	private void OnDisable()
	{
		animateGemsBar = false;
	}

	private void Update()
	{
		// The bar counts the passes toward the next 10-level reward and is full on the reward
		// itself. It shows the count before this pass until it is told to fill.
		float target = ((DataManager.Instance.currentScore + 9) % 10 + 1) * 0.1f;
		Vector3 scale = _gemsBar.localScale;
		scale.x = animateGemsBar ? Mathf.MoveTowards(scale.x, target, Time.deltaTime) : target - 0.1f;
		_gemsBar.localScale = scale;
	}
}
