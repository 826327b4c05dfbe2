/*
 * Adds a wait limit to a task's result by blocking a pool thread on the task.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Renci.Instances
{
    public static class TaskTimeoutExtensions
    {

        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {

            return Task.Factory.StartNew(() =>
            {
                // On timeout it throws a WebException with Timeout status; the original task keeps
                // running.
                if (!task.Wait((int)timeout.TotalMilliseconds))
                {
                    TimeoutException te = new TimeoutException();
                    throw new WebException(te.Message, te, WebExceptionStatus.Timeout, null);
                }

                return task.Result;
            });
        }
    }
}
