/*
 * Polls a ServiceController every 250 ms until it reports the desired status or the timeout
 * elapses. A timeout ends the wait silently, without throwing.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace ZalbeLio.Extensions {

  public static class ServiceControllerExtensions {

    public static async Task WaitForStatusAsync(this ServiceController controller, ServiceControllerStatus desiredStatus, TimeSpan timeout, CancellationToken cancellationToken) {
      var start = DateTime.UtcNow;
      controller.Refresh();
      while (controller.Status != desiredStatus) {
        // Elapsed time is checked before each delay, so the total wait can overrun the timeout by
        // up to one poll.
        if (DateTime.UtcNow - start > timeout) break;
        // Cancellation makes Task.Delay throw, which ends the wait with a TaskCanceledException.
        await Task.Delay(250, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        controller.Refresh();
      }
    }

    public static async Task WaitForStatusAsync(this ServiceController controller, ServiceControllerStatus desiredStatus, TimeSpan timeout) {
      var start = DateTime.UtcNow;
      controller.Refresh();
      while (controller.Status != desiredStatus) {
        if (DateTime.UtcNow - start > timeout) break;
        await Task.Delay(250).ConfigureAwait(continueOnCapturedContext: false);
        controller.Refresh();
      }
    }
  }
}
