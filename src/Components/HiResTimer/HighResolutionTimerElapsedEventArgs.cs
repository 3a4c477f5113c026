/*
 * Event data for a high-resolution timer tick, exposing the measured Delay as read-only.
 */
using System;

namespace ZalbeLio.Components.HiResTimer
{
	public class HighResolutionTimerElapsedEventArgs : EventArgs
	{
		// The time delay in milleseconds
		internal HighResolutionTimerElapsedEventArgs(double delay)
		{
			Delay = delay;
		}

		public double Delay { get; }
	}
}
