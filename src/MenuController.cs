/*
 * Scales a menu's content to zero on reset, grows it in over 0.3 s and shrinks it over 0.2 s,
 * stopping any running animation each time. The callback given to ResetContent runs once, when a
 * show finishes.
 */
using UnityEngine;
using ELBELIA;

/// <summary>
/// A menu's content, shown and hidden through the menu's Animator2D.
/// </summary>
public class MenuController : MonoBehaviour
{
	private System.Action _onFinished = null;

	public void ResetContent(System.Action onFinished)
	{
		_onFinished = onFinished;
		GetComponent<Animator2D>().StopAllAnimations().SetScale(0f);
	}

	public void AnimateContent()
	{
		GetComponent<Animator2D>()
			.StopAllAnimations()
			.StartAnimation(false)
			.ScaleTo(1f, 0.3f, Easing.easeOut)
			.PerformAction(ContentShown);
	}

	public void HideContent()
	{
		GetComponent<Animator2D>()
			.StopAllAnimations()
			.StartAnimation(false)
			.ScaleTo(0f, 0.2f, Easing.easeIn);
	}

	private void ContentShown()
	{
		System.Action onFinished = _onFinished;
		// The callback is cleared before it runs, so it fires once even if it resets the content
		// again.
		_onFinished = null;
		if (onFinished != null)
		{
			onFinished();
		}
	}
}
