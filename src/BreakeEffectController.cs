using UnityEngine;
using ELBELIA;

public class BreakeEffectController : MonoBehaviour
{
	[SerializeField]
	private float _duration = 0.6f;
	[SerializeField]
	private float _distance = 1f;

	/// <summary>
	/// Each path of the collider becomes a shard that flies out from the centre and fades; the
	/// effect goes when they are done.
	/// </summary>
	public void StartFromCollider(PolygonCollider2D collider)
	{
		for (int i = 0; i < collider.pathCount; i++)
		{
			Vector2[] path = collider.GetPath(i);
			Vector2 center = Vector2.zero;
			foreach (Vector2 point in path)
			{
				center += point / path.Length;
			}
			GameObject shard = new GameObject("Shard");
			shard.transform.SetParent(transform, false);
			shard.AddComponent<PolygonCollider2D>().SetPath(0, path);
			shard.AddComponent<SpriteRenderer>();
			Animator2D animator = shard.AddComponent<Animator2D>();
			animator.StartAnimation(false).MoveBy(center.normalized * _distance, _duration, Easing.easeOut);
			animator.StartAnimation(false).FadeTo(0f, _duration);
		}
		Destroy(gameObject, _duration);
	}
}
