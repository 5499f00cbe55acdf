// Stand-in for the EZObjectPools library's pool: copies of one template, handed out again once
// they are set inactive.
using System.Collections.Generic;
using UnityEngine;

namespace EZObjectPools
{
	public class EZObjectPool : MonoBehaviour
	{
		[SerializeField]
		private GameObject _template = null;
		private List<GameObject> _objects = null;

		private void Awake()
		{
			_objects = new List<GameObject>();
		}

		// An inactive copy, or a new one, placed at position and set active.
		public GameObject GetObject(Vector3 position)
		{
			GameObject obj = _objects.Find(o => !o.activeSelf);
			if (obj == null)
			{
				obj = Instantiate(_template, transform);
				_objects.Add(obj);
			}
			obj.transform.position = position;
			obj.SetActive(true);
			return obj;
		}
	}
}
