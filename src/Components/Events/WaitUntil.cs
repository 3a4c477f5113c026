/*
 * Lets an async caller wait, up to a timeout in milliseconds, until Prop holds one of a set of
 * allowed values. The Prop setter signals a one-slot semaphore that each WaitUntilPropertyIs call
 * creates anew.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalbeLio.Components.Events
{
	public class WaitUntil<T>
	{
		private IEnumerable<T> _allowedValues;
		private SemaphoreSlim _gotAllowed;

		private T _prop;

		public T Prop
		{
			get => _prop;
			set
			{
				_prop = value;
				// Releasing only at count 0, one setter at a time, keeps the max-1 semaphore from
				// throwing SemaphoreFullException.
				if (_allowedValues != null && _allowedValues.Contains(value))
					lock (_gotAllowed) if (_gotAllowed.CurrentCount == 0) _gotAllowed.Release();
			}
		}


		public async Task<bool> WaitUntilPropertyIs(int timeout, IEnumerable<T> allowedValues)
		{
			// A fresh semaphore starting at 0 means a signal from an earlier wait cannot satisfy
			// this one. A value that is already allowed returns true without waiting.
			_gotAllowed = new SemaphoreSlim(0, 1);
			_allowedValues = allowedValues;
			bool gotAllowed = _allowedValues.Contains(Prop);

			if (!gotAllowed)
			{
				gotAllowed = await _gotAllowed.WaitAsync(timeout);
			}


			return gotAllowed;
		}
	}
}
