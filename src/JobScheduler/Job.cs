/*
 * Holds one scheduled unit of work: the action to run, when to run it, and the token for
 * cancelling it, all fixed at construction.
 */
using System;
using System.Threading;

namespace ZalbeLio.JobScheduler
{
    public class Job
    {
        public DateTime ExecutionTime { get; }
        public Action JobAction { get; }
        public CancellationToken CancellationToken { get; }

        /// <summary>
        /// Only code in the same assembly can create jobs, and the arguments are stored as given,
        /// without validation.
        /// </summary>
        internal Job(DateTime executionTime, Action job, CancellationToken cancellationToken)
        {
            ExecutionTime = executionTime;
            JobAction = job;
            CancellationToken = cancellationToken;
        }
    }
}
