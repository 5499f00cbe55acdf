// Stand-in for the ELBELIA toolkit's easing curves and coloured log (an imported library); the
// colours are dropped, each line goes to Debug.Log.
using UnityEngine;

namespace ELBELIA
{
	public enum Easing
	{
		linear,
		easeIn,
		easeOut,
	}

	public static class Log
	{
		public static void Magenta(string message)
		{
			Debug.Log(message);
		}

		public static void Green(string message)
		{
			Debug.Log(message);
		}

		public static void Black(string message)
		{
			Debug.Log(message);
		}

		public static void Red(string message)
		{
			Debug.Log(message);
		}
	}
}
