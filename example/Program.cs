// Starts the game and reads the player's actions from standard input (see README.md).
using System;

public static class Program
{
	public static void Main()
	{
		Scene.Start();
		Console.Write(Scene.Told());
		Console.WriteLine("ready");
		string line;
		while (!UnityEngine.Engine.hasQuit && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			Console.Write(Scene.Do(line));
		}
	}
}
