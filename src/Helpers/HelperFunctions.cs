namespace ZalbeLio.Helpers
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	public static class HelperFunctions
	{
		/// <summary>
		/// Sends the action to the current synchronization context, or runs it directly when there
		/// is none.
		/// </summary>
		public static void RunInSynchronizationContext(this Action action)
		{
			var context = SynchronizationContext.Current;
			if (context == null)
			{
				action();
			}
			else
			{
				context.Send(_ => action(), null);
			}
		}

		/// <summary>
		/// Type, message and stack trace of the exception and of each inner one, every line
		/// starting with the given prefix.
		/// </summary>
		public static string GetExceptionDetails(this Exception exception, string prefix = "")
		{
			var details = new StringBuilder();
			for (var current = exception; current != null; current = current.InnerException)
			{
				var text = current.GetType().FullName + ": " + current.Message + Environment.NewLine + current.StackTrace;
				foreach (var line in text.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
				{
					details.AppendLine(prefix + line);
				}
			}
			return details.ToString();
		}

		public static void DebugLine(string line)
		{
			Debug.WriteLine(line);
		}

		/// <summary>
		/// The two-letter ISO region of this system, IV for the invariant culture.
		/// </summary>
		public static string GetSystemRegionCode()
		{
			return RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}

		/// <summary>
		/// Observes a fault of the task by writing it to the debug output, and returns the task.
		/// </summary>
		public static Task GrabExceptionsAndReturnTask(Task task)
		{
			task.ContinueWith(t => DebugLine(t.Exception.GetExceptionDetails()), TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}

		/// <summary>
		/// Sends one ICMP echo to the address; true when it is answered within the timeout.
		/// </summary>
		public static async Task<bool> AsyncTestProxyConnectionWithPingRequest(IPAddress ipAddress, CancellationToken cancellationToken, int timeoutMs)
		{
			using (var ping = new Ping())
			using (cancellationToken.Register(ping.SendAsyncCancel))
			{
				var reply = await ping.SendPingAsync(ipAddress, timeoutMs);
				return reply.Status == IPStatus.Success;
			}
		}

		public static bool IsNullOrEmpty(this string[] array)
		{
			return array == null || array.Length == 0;
		}
	}
}
