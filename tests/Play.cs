using System;
using System.IO;
using UnityEngine;

// The player's side of the tests: a fresh save, the example's scene and its commands.
public static class Play
{
	public static StringWriter output;

	public static void Start(int level = 0, int runs = 0)
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("currentLevel", level);
		PlayerPrefs.SetInt("runsCount", runs);
		output = new StringWriter();
		Console.SetOut(output);
		Scene.Build();
		Scene.Wait(4f);
	}

	public static string Show()
	{
		return Scene.Show();
	}

	public static void Run(params string[] lines)
	{
		foreach (string line in lines)
		{
			Scene.Run(line);
		}
	}

	// Stretches the goo fully away from the target and lets go.
	public static void Throw(Vector2 target)
	{
		Vector2 launcher = new Vector2(0f, -2f);
		Vector2 pull = launcher - (target - launcher).normalized * 3f;
		Run("down 540 576", "move " + Pixels(pull), "wait 0.3", "up", "wait 1");
	}

	public static string Pixels(Vector2 world)
	{
		return Mathf.RoundToInt(540f + world.x * 192f) + " " + Mathf.RoundToInt(960f + world.y * 192f);
	}

	public static LampController[] Lamps()
	{
		return (LampController[])Scene.Get(Scene.Get(Scene.controller, "_levelController"), "_lamps");
	}

	public static int[] Ammo()
	{
		return (int[])Scene.Get(Scene.controller, "_bulletsCount");
	}

	// Throws downward until the ammo is out and a popup shows.
	public static void WasteAmmo()
	{
		for (int i = 0; i < 30 && !Scene.controller.popupVisible; i++)
		{
			Throw(new Vector2(0f, -6f));
		}
	}
}
