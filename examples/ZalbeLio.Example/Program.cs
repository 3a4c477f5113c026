/*
 * Console example that passes its command line to a CommandLineParser together with a Handler
 * whose attributed private methods answer the switches. "/distance <code> [<code>]" prints the
 * distance between two countries. No switch prints the usage text, and an unknown switch prints an
 * error and then the usage. Main blocks on the parser's task and maps a true result to exit code 0
 * and false to 1, so any handler that returns false makes the process fail.
 */
namespace ZalbeLio.Example
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ZalbeLio.Components.CommandLineParser;
	using ZalbeLio.Components.CountryDistance;
	using ZalbeLio.Helpers;

	public static class Program
	{
		public static int Main(string[] args)
		{
			// Under Mono the first command-line argument is the program's full path, which would
			// read as a switch, so the parser gets the program's name instead.
			var commandLine = new[] { AppDomain.CurrentDomain.FriendlyName }.Concat(args).ToList();
			// HandleCommandLine returns a Task<bool>, and .Result blocks until every handler has
			// finished before the exit code is chosen.
			return new CommandLineParser(new Handler()).HandleCommandLine(RunLevel.Running, "/", commandLine).Result ? 0 : 1;
		}
	}

	internal class Handler
	{
		[CommandLineFunction("distance")]
		private bool Distance(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
		{
			if (values.Count == 0)
			{
				// The usage text is printed, but returning false still gives exit code 1 for a
				// bare "/distance".
				Usage(values, runLevel, commandLine);
				return false;
			}
			// With one value the start is the system's region code, so "/distance fr" on a machine
			// in region DE measures from DE to FR.
			var from = values.Count > 1 ? values[1] : HelperFunctions.GetSystemRegionCode();
			var distance = DistanceCalculator.GetDistanceTo(values[0], from);
			// GetDistanceTo reports an unknown code on either side as double.MaxValue, not as an
			// exception.
			if (distance == double.MaxValue)
			{
				// A known code is at distance 0 from itself.
				var unknown = DistanceCalculator.GetDistanceTo(values[0], values[0]) == double.MaxValue ? values[0] : from;
				Console.WriteLine($"{unknown} is no known country code.");
				return false;
			}
			// The distance is in metres, so dividing by 1000 and formatting with F0 prints whole
			// kilometres, e.g. 878000 m becomes "878 km".
			Console.WriteLine($"{values[0].ToUpper()} is {distance / 1000:F0} km from {from.ToUpper()}.");
			return true;
		}

		[CommandLineDefaultFunction]
		private bool Usage(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
		{
			Console.WriteLine("Usage: ZalbeLio.Example.exe /distance <country> [<from country>]");
			Console.WriteLine("  Prints the distance in km between two countries given by their ISO codes;");
			Console.WriteLine("  without <from country> it starts at this system's region.");
			return true;
		}

		[UnhandledCommandLineFunction]
		private bool Unhandled(string command, string separator, List<string> values, RunLevel runLevel, ICollection<string> commandLine)
		{
			Console.WriteLine($"Unknown switch: {command}");
			Usage(values, runLevel, commandLine);
			return false;
		}
	}
}
