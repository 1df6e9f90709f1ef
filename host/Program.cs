// Part of the host: reads typed commands from standard input, one a line, after booting the first scene.
using System;

public static class Program
{
	public static void Main(string[] args)
	{
		GameHost.Boot(args.Length > 0 ? args[0] : "SplashScene");
		for (string line; (line = Console.ReadLine()) != null;)
		{
			Console.WriteLine("> " + line);
			try { if (!GameHost.Execute(line)) break; }
			catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
		}
	}
}
