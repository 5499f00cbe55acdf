// Stand-in for the app store's billing: no store here. It is initialised and answers each buy on
// the next frame, unpaid; only a test's own call to AnswerPaid makes it answer paid.
using UnityEngine;

public class Purchaser : MonoBehaviour
{
	public static Purchaser Instance = null;
	private bool _paid = false;
	private System.Action<bool> _answer = null;

	private void Awake()
	{
		Instance = this;
	}

	public bool IsInitialized()
	{
		return true;
	}

	public void AnswerPaid(bool paid)
	{
		_paid = paid;
	}

	public void BuyProduct(int index, System.Action<bool> answer)
	{
		Debug.Log("Purchaser: buy product " + index);
		_answer = answer;
	}

	private void Update()
	{
		if (_answer != null)
		{
			System.Action<bool> answer = _answer;
			_answer = null;
			Debug.Log("Purchaser: " + (_paid ? "paid" : "unpaid"));
			answer(_paid);
		}
	}
}
