using System;
using System.IO;

using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Starts Cavemen: the settings file gives the startup parameters, and the command line
	/// overrides them.
	/// </summary>
	public static class Program
	{
		public const string SETTINGS_FILE = @"Core\Settings.xml";

		[STAThread]
		public static void Main(string[] args)
		{
			new CGame(ReadStartupParameters(args)).Run();
		}

		public static StartupParameters ReadStartupParameters(string[] args)
		{
			StartupParameters parameters = new StartupParameters();
			using (Stream stream = File.OpenRead(Kernel.GetFullPath(SETTINGS_FILE)))
			{
				parameters.DecodeConfigFile(stream);
			}
			parameters.DecodeCommandLine(args);
			return parameters;
		}
	}
}
