using UnityEngine;

/// <summary>
/// A bonus of a level: placeholders in the level prefabs, and the runtime gem and battery.
/// </summary>
public class BonusController : MonoBehaviour
{
	public BonusType _type;
	[HideInInspector]
	public string gemId;
	public Color color = Color.white;
	[HideInInspector]
	public int index;
	[SerializeField]
	private int _spread = 30;

	private void Start()
	{
		if (_type == BonusType.Battery)
		{
			GetComponent<SpriteRenderer>().color = color;
		}
	}

	// A gem is picked up; a multiplier splits the bullet; a battery has no play rule.
	public void Touch(BulletController bullet)
	{
		switch (_type)
		{
			case BonusType.Diamond:
				DataManager.Instance.CollectGem(gemId);
				GameController.Instance.PlayGameEffect(GameEffect.PickupGem);
				GameController.Instance.GenerateGem(transform.position);
				gameObject.SetActive(false);
				Destroy(gameObject);
				break;
			case BonusType.X2:
			case BonusType.X3:
			case BonusType.X4:
				GameController.Instance.CreateBullets(bullet, (int)_type, _spread);
				break;
		}
	}
}
