using System;
using System.Diagnostics;
using System.Windows.Forms;
using Cavemen;

/// <summary>
/// Runs the game as Main does, with a timer on the game's own thread that takes the steps of a
/// test and ends the game when they are done (or after a minute).
/// </summary>
public static class GameRunner
{
	public static bool RunUntil(string[] args, Func<bool> done)
	{
		CGame game = new CGame(Program.ReadStartupParameters(args));
		Stopwatch watch = Stopwatch.StartNew();
		bool reached = false;
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			reached = done();
			if (reached || watch.Elapsed.TotalSeconds > 60)
			{
				timer.Stop();
				game.Terminate();
			}
		};
		timer.Start();
		game.Run();
		timer.Dispose();
		return reached;
	}
}
