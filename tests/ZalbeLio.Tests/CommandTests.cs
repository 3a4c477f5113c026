/*
 * Tests the CommandInvocator wrappers, which run a callback before the wrapped command and may
 * stop it, and AsyncDelegateCommand, whose CanExecute stays false while its current execution is
 * unfinished.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xunit;
using ZalbeLio.Commands;

namespace ZalbeLio.Tests
{
	public class CommandTests
	{
		/// <summary>
		/// Setting CurrentExecution directly lets the test decide whether an execution counts as
		/// still running.
		/// </summary>
		private class RunningCommand : AsyncDelegateCommand
		{
			public RunningCommand(Task running, bool enabled) : base(() => running, () => enabled)
			{
				CurrentExecution = running;
			}
		}

		[Fact]
		public void CommandInvocatorRunsTheInvocatorFirstAndMaySuppressTheCommand()
		{
			var calls = new List<string>();
			ICommand command = new DelegateCommand(p => calls.Add("command:" + p), p => p != null);

			CommandInvocator.GetCommandInvocator(command, (c, p, data) => { calls.Add("invocator:" + p + data); return true; }, "!").Execute("a");
			CommandInvocator.GetCommandInvocator(command, () => calls.Add("action")).Execute("b");
			var wrapped = CommandInvocator.GetCommandInvocator(command, () => false);
			wrapped.Execute("c");

			// A callback returning true suppresses the command, so "command:a" is missing. The
			// Action overload always lets the command run, and a Func returning false lets it run
			// too.
			Assert.Equal(new[] { "invocator:a!", "action", "command:b", "command:c" }, calls);
			// The wrapper takes CanExecute from the wrapped command, whose predicate rejects a
			// null parameter.
			Assert.False(wrapped.CanExecute(null));
		}

		[Fact]
		public void AsyncDelegateCommandIsDisabledWhileItsTaskRuns()
		{
			var running = new TaskCompletionSource<bool>();

			Assert.False(new RunningCommand(running.Task, true).CanExecute(null));
			running.SetResult(true);
			Assert.True(new RunningCommand(running.Task, true).CanExecute(null));
			// A finished task is not enough: the command's own enablement predicate must also
			// return true.
			Assert.False(new RunningCommand(running.Task, false).CanExecute(null));
		}
	}
}
