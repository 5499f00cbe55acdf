using UnityEngine;
using ELBELIA;

public class PopupContanerController : MonoBehaviour
{
	[SerializeField]
	private BtnShopController _btnShop = null;

	/// <summary>
	/// The gem images fly to the shop button and go; with add the gems count rises by value there.
	/// </summary>
	public void AnimateGems(GameObject[] gems, int value, float duration, bool add)
	{
		for (int i = 0; i < gems.Length; i++)
		{
			GameObject gem = gems[i];
			Animator2D animator = gem.GetComponent<Animator2D>()
				.StartAnimation(false)
				.MoveTo(_btnShop.transform.position, duration, Easing.easeIn);
			if (add && i == 0)
			{
				animator.PerformAction(() =>
				{
					DataManager.Instance.IncreaseGemsCountBy(value, true);
					_btnShop.UpdateGemsValue(DataManager.Instance.gemsCount);
				});
			}
			animator.PerformAction(() => Destroy(gem));
		}
	}
}
