using System;
using System.Diagnostics;
using System.Reflection;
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
		return RunUntil(Program.ReadStartupParameters(args), done);
	}

	public static bool RunUntil(StartupParameters parameters, Func<bool> done)
	{
		CGame game = new CGame(parameters);
		Stopwatch watch = Stopwatch.StartNew();
		bool reached = false;
		Exception failure = null;
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// A step that throws ends the run; thrown inside the tick it would stop at WinForms'
			// error dialog instead.
			try { reached = done(); }
			catch (Exception e) { failure = e; }
			if (reached || failure != null || watch.Elapsed.TotalSeconds > 60)
			{
				timer.Stop();
				game.Terminate();
			}
		};
		timer.Start();
		game.Run();
		timer.Dispose();
		if (failure != null)
			throw new Exception("A step failed", failure);
		return reached;
	}

	/// <summary>
	/// Presses and releases the mouse at a point of the render target, as a tap does.
	/// </summary>
	public static void Click(int x, int y)
	{
		Control target = CGame.Instance.RenderSystem.RenderTarget;
		MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
		typeof(Control).GetMethod("OnMouseDown", flags).Invoke(target, new object[] { e });
		typeof(Control).GetMethod("OnMouseUp", flags).Invoke(target, new object[] { e });
	}
}
