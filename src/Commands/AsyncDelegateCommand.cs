/*
 * Wraps an asynchronous delegate as a WPF ICommand that reports itself unavailable while the task
 * it last started is still running. Execute stores the delegate's task in CurrentExecution and
 * awaits it. It then clears CurrentExecution and asks the CommandManager to requery, so CanExecute
 * turns true again once the task ends. Availability changes reach listeners through
 * CommandManager.RequerySuggested rather than through an event field of its own.
 */
namespace ZalbeLio.Commands
{
	using System;
	using System.Diagnostics;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using ZalbeLio.Helpers;

	public class AsyncDelegateCommand : ICommand
	{
		private readonly Func<bool> _canExecuteFunction;
		protected readonly Func<Task> ExecuteAsyncFunction;
		protected readonly Func<object, Task> ExecuteAsyncWithParamFunction;
		protected readonly bool ThrowExceptions;
		public Task CurrentExecution { get; protected set; }

		public AsyncDelegateCommand(Func<Task> executeAsync, Func<bool> canExecute = null,
			bool throwExceptions = true)
		{
			if (executeAsync == null)
			{
				throw new ArgumentNullException(@"executeAsync");
			}
			ExecuteAsyncFunction = executeAsync;
			_canExecuteFunction = canExecute;
			ThrowExceptions = throwExceptions;
		}

		public AsyncDelegateCommand(Func<object, Task> executeAsync, Func<bool> canExecute = null,
			bool throwExceptions = true)
		{
			if (executeAsync == null)
			{
				throw new ArgumentNullException(@"executeAsync");
			}
			ExecuteAsyncWithParamFunction = executeAsync;
			_canExecuteFunction = canExecute;
			ThrowExceptions = throwExceptions;
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter)
		{
			// A running task blocks re-entry. Execute does not check this itself, so the guard
			// holds only for callers, such as bound controls, that ask CanExecute first.
			if (CurrentExecution != null && !CurrentExecution.IsCompleted)
			{
				return false;
			}
			return (_canExecuteFunction == null) || _canExecuteFunction.Invoke();
		}

		public virtual async void Execute(object parameter)
		{
			try
			{
				// Each constructor sets exactly one of the two delegates, so at most one of these
				// branches runs.
				if (ExecuteAsyncFunction != null)
				{
					CurrentExecution = ExecuteAsyncFunction();
				}
				if (ExecuteAsyncWithParamFunction != null)
				{
					CurrentExecution = ExecuteAsyncWithParamFunction(parameter);
				}
				// A delegate that returns a null task leaves CurrentExecution null, and nothing is
				// awaited.
				if (CurrentExecution != null)
				{
					await CurrentExecution;
				}
			}
			catch (TaskCanceledException tce)
			{
				Debug.WriteLine("TaskCanceledException AsyncDelegateCommand::Execute", tce);
			}
			catch (Exception ex)
			{
				Debug.WriteLine("Unknown exception in AsyncDelegateCommand::Execute", ex);
				if (ThrowExceptions)
				{
					// Execute is async void, so a rethrown exception surfaces on the
					// synchronization context that was current when Execute started, not at the
					// caller.
					throw;
				}
			}
			finally
			{
				// The task is cleared before the requery so that CanExecute sees the command as
				// idle. This runs after success, cancellation and rethrow alike.
				CurrentExecution = null;
				HelperFunctions.RunInSynchronizationContext(CommandManager.InvalidateRequerySuggested);
			}
		}

		public void RaiseCanExecuteChanged()
		{
			HelperFunctions.RunInSynchronizationContext(CommandManager.InvalidateRequerySuggested);
		}
	}
}
