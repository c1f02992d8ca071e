using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Cavemen;

/// <summary>
/// Runs the game as Main does, with a timer on the game's own thread that takes the steps of a
/// test and ends the game when they are done, after a minute, or when a step throws.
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
	/// Presses and releases the mouse at a screen point of the render target, as a tap does.
	/// </summary>
	public static void Tap(Point screen)
	{
		Control target = CGame.Instance.RenderSystem.RenderTarget;
		MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, screen.X, screen.Y, 0);
		foreach (string handler in new string[] { "OnMouseDown", "OnMouseUp" })
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { args });
	}

	/// <summary>Taps the middle of a button held in a menu's config field (for example "menuConfig", "cPlay").</summary>
	public static void Tap(CMenu menu, string configField, string buttonField)
	{
		object config = Field(menu, configField);
		CMenuItem item = (CMenuItem)Field(config, buttonField);
		Tap(CMenuSystem.Instance.MenuToScreen(new Point(item.Position.X + item.Size.Width / 2, item.Position.Y + item.Size.Height / 2)));
	}

	public static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
	}
}
