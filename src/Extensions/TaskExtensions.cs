using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZalbeLio.Extensions {

  public static class TaskExtensions {

    public static Task WhenCanceled(this CancellationToken cancellationToken) {
      var tcs = new TaskCompletionSource<bool>();

      // If the token is already cancelled the callback runs at once; a token that can never be
      // cancelled yields a task that never completes.
      cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).SetResult(true), tcs);
      return tcs.Task;
    }

    public static Task AsTask(this CancellationToken cancellationToken) => cancellationToken.WhenCanceled();

    /// <summary>
    /// Run an asynchronous task on the given SynchronizationContext and return a task that completes with its result.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="func"></param>
    /// <returns></returns>
    public static Task<T> SendAsync<T>(this System.Threading.SynchronizationContext context, Func<Task<T>> func) {
      var tcs = new TaskCompletionSource<T>();
      // Post queues func onto the context and returns immediately; the returned task finishes once
      // func has completed there.
      context.Post(async _ => {
        try {
          var result = await func();
          tcs.SetResult(result);
        } catch (Exception e) { tcs.SetException(e); }
      }, null);

      return tcs.Task;
    }
  }
}
