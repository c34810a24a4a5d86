// The start: `dotnet run --project host` starts the game and reads the player's commands from
// standard input, one a line, until quit or the end of the input.
using System;
using UnityEngine.StandIn;

static class Program
{
	static void Main()
	{
		Game game = Game.Start(Runtime.DataPath, Console.Out);
		string line;
		while (!game.Ended && (line = Console.ReadLine()) != null)
		{
			game.Run(line);
		}
		if (!game.Ended) game.Run("quit");
	}
}
