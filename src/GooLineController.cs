using System.Collections.Generic;
using UnityEngine;
using EZObjectPools;

/// <summary>
/// The stretched goo of the launcher, laid out of pooled pieces.
/// </summary>
public class GooLineController : MonoBehaviour
{
	[HideInInspector]
	public Color color;
	[HideInInspector]
	public EZObjectPool gooPool = null;
	public float maxDistance = 2.5f;
	[SerializeField]
	private float _pieceSpacing = 0.25f;
	private List<GameObject> _pieces = null;

	private void Awake()
	{
		_pieces = new List<GameObject>();
	}

	// The pieces go back to the pool.
	private void OnDestroy()
	{
		foreach (GameObject piece in _pieces)
		{
			piece.SetActive(false);
		}
	}

	/// <summary>
	/// Lays pieces from one point to the other, their widths going from fromWidth to toWidth, and
	/// returns the end reached; with limit, the end is pulled back to maxDistance.
	/// </summary>
	public Vector3 DrawLine(Vector3 from, float fromWidth, Vector3 to, float toWidth, bool limit)
	{
		if (limit && (to - from).magnitude > maxDistance)
		{
			to = from + (to - from).normalized * maxDistance;
		}
		int count = Mathf.RoundToInt((to - from).magnitude / _pieceSpacing) + 1;
		for (int i = 0; i < count; i++)
		{
			float t = count > 1 ? (float)i / (count - 1) : 0f;
			if (i == _pieces.Count)
			{
				_pieces.Add(gooPool.GetObject(from));
			}
			_pieces[i].transform.position = Vector3.Lerp(from, to, t);
			_pieces[i].transform.localScale = Vector3.one * Mathf.Lerp(fromWidth, toWidth, t);
			_pieces[i].GetComponent<SpriteRenderer>().color = color;
		}
		while (_pieces.Count > count)
		{
			_pieces[count].SetActive(false);
			_pieces.RemoveAt(count);
		}
		return to;
	}
}
