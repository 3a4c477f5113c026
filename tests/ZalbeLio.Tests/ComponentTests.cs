/*
 * Timing- and GC-based tests of DebouncedAction, WeakConcurrentDictionary, WaitUntil and
 * JobScheduler. They rely on sleeps, waits and forced collections, so the intervals leave generous
 * slack around each expected moment.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZalbeLio.Components.DebouncedAction;
using ZalbeLio.Components.Dictionary;
using ZalbeLio.Components.Events;
using ZalbeLio.JobScheduler;

namespace ZalbeLio.Tests
{
	public class ComponentTests
	{
		[Fact]
		public async Task DebouncedActionRunsOnceAfterTheLastOfABurst()
		{
			var runs = 0;
			// The action is delayed 500 ms. Three Invalidate calls 100 ms apart keep restarting
			// the delay, so nothing runs until about 500 ms after the last call.
			var debounced = new DebouncedAction(() => Interlocked.Increment(ref runs), 500);
			for (var i = 0; i < 3; i++)
			{
				debounced.Invalidate();
				Thread.Sleep(100);
			}
			Assert.Equal(0, runs);
			await Task.Delay(1000);
			Assert.Equal(1, runs);

			// With nothing pending, FinishNow does not run the action. After Invalidate it runs it
			// at once, and the pending delay does not fire again later.
			debounced.FinishNow();
			debounced.Invalidate();
			debounced.FinishNow();
			Assert.Equal(2, runs);
			await Task.Delay(1000);
			Assert.Equal(2, runs);
		}

		/// <summary>
		/// NoInlining keeps the only reference to the object inside this frame, so the forced
		/// collection can reclaim it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddShortLived(WeakConcurrentDictionary<string, object> dictionary)
		{
			dictionary.Add("gone", new object());
		}

		[Fact]
		public void WeakConcurrentDictionaryHoldsItsValuesWeakly()
		{
			var dictionary = new WeakConcurrentDictionary<string, object>();
			var kept = new object();
			dictionary.Add("kept", kept);
			AddShortLived(dictionary);
			// Collecting, running finalizers and collecting again lets objects freed by finalizers
			// go as well.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			Assert.Same(kept, dictionary["kept"]);
			Assert.False(dictionary.TryGetValue("gone", out _));
			Assert.Equal(new[] { kept }, dictionary.Values);
			// Adding an existing key whose value is still alive throws instead of replacing it.
			Assert.Throws<InvalidOperationException>(() => dictionary.Add("kept", new object()));
			GC.KeepAlive(kept);
		}

		[Fact]
		public void WeakConcurrentDictionaryIndexerReplacesAValue()
		{
			var dictionary = new WeakConcurrentDictionary<string, string>();
			string first = "first", second = "second";
			dictionary["key"] = first;
			dictionary["key"] = second;

			Assert.Same(second, dictionary["key"]);
		}

		[Fact]
		public async Task WaitUntilEndsWhenAnAllowedValueArrivesOrTimesOut()
		{
			var wait = new WaitUntil<int> { Prop = 1 };
			// The task completes true once Prop takes one of the allowed values within 5000 ms, so
			// setting it to 4 leaves the task waiting.
			var waiting = wait.WaitUntilPropertyIs(5000, new[] { 2, 3 });
			wait.Prop = 4;
			Assert.False(waiting.IsCompleted);
			wait.Prop = 3;
			Assert.True(await waiting);

			// A property that already holds an allowed value completes true at once; 7 never
			// arrives, so the wait ends false after 50 ms.
			Assert.True(await wait.WaitUntilPropertyIs(10, new[] { 3 }));
			Assert.False(await wait.WaitUntilPropertyIs(50, new[] { 7 }));
		}

		[Fact]
		public void JobSchedulerRunsADueJob()
		{
			using (var ran = new ManualResetEventSlim())
			{
				new JobScheduler.JobScheduler().ScheduleJob(DateTime.Now, ran.Set);

				Assert.True(ran.Wait(5000));
			}
		}

		[Fact]
		public void JobSchedulerSkipsACancelledJobAndARemovedOne()
		{
			var scheduler = new JobScheduler.JobScheduler();
			var runs = 0;
			using (var cancelled = new CancellationTokenSource())
			using (var last = new ManualResetEventSlim())
			{
				scheduler.ScheduleJob(DateTime.Now, () => runs++, cancelled.Token);
				cancelled.Cancel();
				// ScheduleJob returns a handle that Remove accepts, so this job is taken off
				// before it is due.
				scheduler.Remove(scheduler.ScheduleJob(DateTime.Now, () => runs++));
				// The later job serves as a checkpoint: by the time it fires, the two due jobs
				// would have run had they not been cancelled or removed.
				scheduler.ScheduleJob(DateTime.Now.AddMilliseconds(1200), last.Set);

				Assert.True(last.Wait(5000));
				Assert.Equal(0, runs);
			}
		}
	}
}
