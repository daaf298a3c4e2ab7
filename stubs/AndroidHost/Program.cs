// Stand-in for the Android device's launcher and screen: `AndroidHost APP.dll` starts the app and prints its
// screen, then runs one command per line from standard input (see Host.Execute) and prints the result.
using System;

namespace AndroidHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: AndroidHost PATH/TO/APP.dll   (commands on stdin: " + Host.Commands + ")");
				return 2;
			}
			Host host;
			try
			{
				host = Host.Start(args[0]);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("AndroidHost: the app did not start: " + e);
				return 1;
			}
			Console.WriteLine(host.Screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
					break;
				if (line.Trim().Length > 0)
					Console.WriteLine(host.Execute(line));
			}
			return 0;
		}
	}
}
