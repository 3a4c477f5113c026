/*
 * Runs actions once their time arrives: ScheduleJob stores each job under a new Guid in a shared
 * dictionary and starts a single one-second timer on first use, whose handler takes every due job
 * out of the dictionary and runs them in parallel. Locking the dictionary guards its contents and
 * the timer's creation. Remove drops a job that has not yet been taken for running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ZalbeLio.Helpers;
using ZalbeLio.Manager;

namespace ZalbeLio.JobScheduler
{
    public class JobScheduler : BaseManager<JobScheduler>
    {
        private readonly Dictionary<Guid, SchedulerJob> _jobs = new();
        private System.Timers.Timer? _scheduleTimer;

        public Guid ScheduleJob(DateTime executionTime, Action actionToPerform)
        {
            return ScheduleJob(executionTime, actionToPerform, CancellationToken.None);
        }

        /// <summary>
        /// The returned Guid is the only handle for Remove; a job runs on the first tick at or
        /// after executionTime, so up to about a second late.
        /// </summary>
        public Guid ScheduleJob(DateTime executionTime, Action actionToPerform, CancellationToken cancellationToken)
        {
            CreateTimer();
            var jobGuid = Guid.NewGuid();
            var schedulerJob = new SchedulerJob(executionTime, actionToPerform, cancellationToken);
            lock (_jobs)
            {
                _jobs.Add(jobGuid, schedulerJob);
            }

            return jobGuid;
        }

        private void CreateTimer()
        {
            lock (_jobs)
            {
                if (_scheduleTimer != null) return;
                _scheduleTimer = new System.Timers.Timer { Interval = 1000 };
                _scheduleTimer.Elapsed += ScheduleTimer_Elapsed;
                _scheduleTimer.Start();
            }
        }

        private void ScheduleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while due jobs are collected and restarted before they run, so
            // slow jobs do not hold up the next scan.
            _scheduleTimer?.Stop();
            var jobsToExecute = new List<SchedulerJob>();
            lock (_jobs)
            {
                var foundDueJob = true;
                while (foundDueJob)
                {
                    foundDueJob = false;
                    foreach (var keyValuePair in _jobs)
                    {
                        if (keyValuePair.Value.ExecutionTime > DateTime.Now) continue;
                        foundDueJob = true;
                        jobsToExecute.Add(keyValuePair.Value);
                        // Removing invalidates the enumerator, so the loop breaks and the while
                        // rescans until a full pass finds nothing due.
                        _jobs.Remove(keyValuePair.Key);
                        break;
                    }
                }
            }

            _scheduleTimer?.Start();
            Parallel.ForEach(jobsToExecute, item =>
            {
                try
                {
                    RunInSynchronizationContext(() =>
                    {
                        // A job cancelled after being taken from the dictionary is skipped, not
                        // rescheduled.
                        if (!item.CancellationToken.IsCancellationRequested)
                        {
                            item.JobAction();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Each job's exception is caught on its own, so one failing job does not stop
                    // the others.
                    Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex, ""));
                }
            });
        }

        public void Remove(Guid jobGuid)
        {
            lock (_jobs)
            {
                _jobs.Remove(jobGuid);
            }
        }
    }

    public class SchedulerJob
    {
        internal SchedulerJob(DateTime executionTime, Action job, CancellationToken cancellationToken)
        {
            ExecutionTime = executionTime;
            JobAction = job;
            CancellationToken = cancellationToken;
        }

        public DateTime ExecutionTime { get; }
        public Action JobAction { get; }
        public CancellationToken CancellationToken { get; }
    }
}
