namespace ZalbeLio.Components.DebouncedAction
{
	using System;
	using System.Timers;

	/// <summary>
	/// Restarts a timer on every Invalidate, so the action runs once, one interval after the last
	/// call.
	/// </summary>
	public class DebouncedAction
	{
		private readonly Action _action;

		private readonly Timer _timer;

		public DebouncedAction(Action action, double interval)
		{
			_action = action;
			_timer = new Timer();
			_timer.Elapsed += Timer_Elapsed;
			_timer.Interval = interval;
		}

		/// <summary>
		/// Runs on a thread-pool thread, not the UI thread; FinishNow stops the timer first, so it
		/// does not fire again, and does nothing when FinishNow has run the pending action already.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			FinishNow();
		}

		/// <summary>
		/// Does nothing when no run is pending, so the action never runs twice for one burst.
		/// </summary>
		public void FinishNow()
		{
			bool pending;
			lock (_timer)
			{
				pending = _timer.Enabled;
				_timer.Stop();
			}
			if (pending) _action.Invoke();
		}

		/// <summary>
		/// Stop then Start resets the countdown to a full interval.
		/// </summary>
		public void Invalidate()
		{
			_timer.Stop();
			_timer.Start();
		}
	}
}
