// Starts the game and reads commands from standard input until it ends:
// wait SECONDS, down X Y, move X Y, up, key escape, press Type.Method [arg], show.
using System;

public static class Program
{
	public static void Main()
	{
		Scene.Build();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Scene.Run(line);
		}
	}
}
