/*
 * Exercises CommandLineParser's dispatch to a handler's attributed private methods. A switch is a
 * separator followed by a name matched without regard to case, and the values after it go to its
 * handler. Forward handlers see every switch, and unhandled handlers get switches nobody answers.
 * Default handlers run for a line without switches, and handlers with containsThisCommand false
 * run when their switch is absent. Each Handler method appends to Calls, so the tests assert both
 * which handlers ran and in what order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using ZalbeLio.Components.CommandLineParser;

namespace ZalbeLio.Tests
{
	public class CommandLineParserTests
	{
		private class Handler
		{
			public readonly List<string> Calls = new List<string>();

			[CommandLineFunction("open")]
			private bool Open(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("open:" + string.Join("|", values));
				return true;
			}

			[CommandLineFunction("stop")]
			private Task<bool> Stop(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("stop");
				// An async handler is awaited like a synchronous one; its false result after the
				// delay still makes the overall result false.
				return Task.Run(async () => { await Task.Delay(10); return false; });
			}

			/// <summary>
			/// Runs only when "/verbose" is absent, and then receives null values, which the
			/// recorded "True" shows.
			/// </summary>
			[CommandLineFunction("verbose", containsThisCommand: false)]
			private bool NoVerbose(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("no verbose:" + (values == null));
				return true;
			}

			/// <summary>
			/// Bound to RunLevel.Running, so a parse at another run level skips it.
			/// </summary>
			[CommandLineFunction("later", RunLevel.Running)]
			private bool Later(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("later");
				return true;
			}

			/// <summary>
			/// RunLevel.All lets the default run whatever level the parse uses.
			/// </summary>
			[CommandLineDefaultFunction(RunLevel.All)]
			private bool Default(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("default");
				return true;
			}

			[ForwardCommandLineFunction]
			private bool Forward(string command, string separator, List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("forward:" + command);
				return true;
			}

			[UnhandledCommandLineFunction]
			private bool Unhandled(string command, string separator, List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("unhandled:" + command);
				return true;
			}
		}

		private class StrictHandler
		{
			public readonly List<string> Calls = new List<string>();

			[CommandLineFunction("later", RunLevel.Running)]
			private bool Later(List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("later");
				return true;
			}

			/// <summary>
			/// With this flag false, a switch whose handler exists only at another run level is not
			/// passed here as unhandled.
			/// </summary>
			[UnhandledCommandLineFunction(notHandledInOtherRunLevels: false)]
			private bool Unhandled(string command, string separator, List<string> values, RunLevel runLevel, ICollection<string> commandLine)
			{
				Calls.Add("unhandled:" + command);
				return true;
			}
		}

		[Fact]
		public async Task HandleCommandLineDispatchesSwitchesWithTheirValues()
		{
			var handler = new Handler();
			// "prog" is the program name and is not parsed. "/Open" matches "open", and the quotes
			// around "b c" are removed. The values stop at the empty argument, so neither it nor
			// "ignored" reaches Open.
			var result = await new CommandLineParser(handler).HandleCommandLine(RunLevel.Running, "/",
				new[] { "prog", "/Open", "a", "\"b c\"", "", "ignored", "/nope", "/later" });

			Assert.True(result);
			// A switch's own handler runs before the forward handler. "/nope" has only forward and
			// unhandled handlers. The absent-switch handler runs last, after all switches, and
			// since no handler returned false the result is true.
			Assert.Equal(new[] { "open:a|b c", "forward:Open", "forward:nope", "unhandled:nope", "later", "forward:later", "no verbose:True" }, handler.Calls);
		}

		[Fact]
		public async Task DefaultHandlersRunForAnEmptyLineAndAbsentSwitchesOnlyWhenAbsent()
		{
			var handler = new Handler();
			Assert.True(await new CommandLineParser(handler).HandleCommandLine(RunLevel.Running, "/", new[] { "prog" }));
			// An empty line calls the default handler, and the absent-switch handler still runs
			// after it.
			Assert.Equal(new[] { "default", "no verbose:True" }, handler.Calls);

			handler.Calls.Clear();
			await new CommandLineParser(handler).HandleCommandLine(RunLevel.Running, "/", new[] { "prog", "/VERBOSE" });
			// "/VERBOSE" counts as the verbose switch despite its case, so the absent-switch
			// handler stays silent.
			Assert.DoesNotContain("no verbose:True", handler.Calls);
		}

		[Fact]
		public async Task AHandlerReturningFalseStopsTheLaterOnesOfItsSwitch()
		{
			var handler = new Handler();
			var result = await new CommandLineParser(handler).HandleCommandLine(RunLevel.Running, "/",
				new[] { "prog", "/stop", "/open", "x" });

			Assert.False(result);
			// Stop's false removes "forward:stop" and makes the result false, but "/open" still
			// runs, so a false result ends only the later handlers of its own switch.
			Assert.Equal(new[] { "stop", "open:x", "forward:open", "no verbose:True" }, handler.Calls);
		}

		[Fact]
		public async Task HandlersOfAnotherRunLevelDoNotRunAndTheSwitchCountsAsUnhandledWhenTheFlagSaysSo()
		{
			var handler = new Handler();
			await new CommandLineParser(handler).HandleCommandLine(RunLevel.All, "/", new[] { "prog", "/later" });
			// At RunLevel.All the Running-only Later is skipped, so "later" is reported to the
			// unhandled handler.
			Assert.Equal(new[] { "forward:later", "unhandled:later", "no verbose:True" }, handler.Calls);

			var strict = new StrictHandler();
			await new CommandLineParser(strict).HandleCommandLine(RunLevel.All, "/", new[] { "prog", "/later", "/other" });
			// Only "other" is reported, and nothing is forwarded because StrictHandler has no
			// forward handler.
			Assert.Equal(new[] { "unhandled:other" }, strict.Calls);
		}

		[Fact]
		public async Task ForwardCommandRunsOneCommandThenTheAbsentSwitchHandlers()
		{
			var handler = new Handler();
			// ForwardCommand runs one named command with the given values, then the forward and
			// absent-switch handlers, without parsing the command line for switches.
			var result = await CommandLineParser.ForwardCommand("open", "/", new List<string> { "f" }, RunLevel.Running, new[] { "prog" }, handler);

			Assert.True(result);
			Assert.Equal(new[] { "open:f", "forward:open", "no verbose:True" }, handler.Calls);
		}

		[Fact]
		public void HasCommandLineParameterIgnoresCaseAndValues()
		{
			var parser = new CommandLineParser(new Handler());
			// The name is matched without regard to case, a value such as "on" is never a switch,
			// and "/debug" is not found when the separator is "-".
			Assert.True(parser.HasCommandLineParameter("debug", "/", new[] { "prog", "/Debug", "on" }));
			Assert.False(parser.HasCommandLineParameter("on", "/", new[] { "prog", "/Debug", "on" }));
			Assert.False(parser.HasCommandLineParameter("debug", "-", new[] { "prog", "/debug" }));
		}
	}
}
