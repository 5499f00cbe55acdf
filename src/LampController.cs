using UnityEngine;

public class LampController : MonoBehaviour
{
	public enum LampState
	{
		Off,
		On,
		Broken,
	}

	public static event System.Action<LampState> OnLampStateChanged;

	[HideInInspector]
	public LampState state = LampState.Off;

	public void SwitchOn()
	{
		SetState(LampState.On);
	}

	// A lamp that is on breaks when hit: shards fly out and the lamp is hidden.
	public void Hit()
	{
		if (state == LampState.On)
		{
			SetState(LampState.Broken);
			GameController.Instance.AddLampBreakeEffect(transform, GetComponent<PolygonCollider2D>());
			gameObject.SetActive(false);
		}
	}

	private void SetState(LampState value)
	{
		state = value;
		if (OnLampStateChanged != null)
		{
			OnLampStateChanged(value);
		}
	}
}
