/*
 * Wraps an ICommand in a new DelegateCommand whose execution first passes through an interceptor,
 * and the wrapped command runs only when the interceptor returns false. Availability comes from
 * the wrapped command, and is true when no command is given. The static factories build an
 * instance and hand out only the wrapper command. They adapt Action and Func<bool> interceptors to
 * the three-argument form.
 */
namespace ZalbeLio.Commands
{
	using System;
	using System.Windows.Input;

	public class CommandInvocator
	{
		private readonly Func<ICommand, object, object, bool> _invocator;
		private readonly ICommand _originalCommand;
		private readonly ICommand _command;
		private readonly object _data;

		public CommandInvocator(ICommand command, Func<ICommand, object, object, bool> invocator, object data = null)
		{
			_originalCommand = command;
			_invocator = invocator;
			_data = data;
			_command = new DelegateCommand(Execute, CanExecute);
		}

		public static ICommand GetCommandInvocator(ICommand command, Func<ICommand, object, object, bool> invocator,
			object data = null)
		{
			var ci = new CommandInvocator(command, invocator, data);
			return ci.GetCommand();
		}

		public static ICommand GetCommandInvocator(ICommand command, Action invocator)
		{
			// invocator returns void -> return false to call command
			var ci = new CommandInvocator(command, (_, __, ___) =>
			{
				invocator();
				return false;
			}, null);
			return ci.GetCommand();
		}

		public static ICommand GetCommandInvocator(ICommand command, Func<bool> invocator)
		{
			// original command will only be called if this function returns false
			var ci = new CommandInvocator(command, (_, __, ___) => invocator(), null);
			return ci.GetCommand();
		}

		private ICommand GetCommand()
		{
			return _command;
		}

		private void Execute(object parameter)
		{
			// The interceptor receives the wrapped command, the execution parameter and the data
			// passed to the constructor. Returning true marks the call as consumed, so the wrapped
			// command is skipped.
			if (_invocator(_originalCommand, parameter, _data) == false)
			{
				_originalCommand?.Execute(parameter);
			}
		}

		private bool CanExecute(object parameter)
		{
			return _originalCommand == null || _originalCommand.CanExecute(parameter);
		}
	}
}
