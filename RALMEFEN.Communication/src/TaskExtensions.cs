/*
 * Adds a time limit to awaiting a task. A timer-driven cancellation token completes a second task,
 * and whichever task finishes first decides whether the call throws OperationCanceledException.
 * The wrapped task is not cancelled and keeps running after a timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALMEFEN.Communication
{
    public static class TaskExtensions
    {
        public static async Task<Task> WithTimeOut(this Task task, int timeOut)
        {
            var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeOut));
            var timeOutCompleted = new TaskCompletionSource<bool>();
            using (cts.Token.Register(() => timeOutCompleted.TrySetResult(true)))
            {
                // The registration is disposed when the using block ends, so a task that wins the
                // race leaves no pending callback.
                if (task != await Task.WhenAny(task, timeOutCompleted.Task))
                {
                    throw new OperationCanceledException(
                        $"The requested task took longer than {timeOut} to completed and timed out.",
                        cts.Token);
                }
            }
            // Returns the original task without awaiting it, so a fault in that task is not thrown
            // here; the caller sees it only by awaiting the returned task.
            return task;
        }

        public static async Task<T> WithTimeOut<T>(this Task<T> task, int timeOut)
        {
            var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeOut));
            var timeOutCompleted = new TaskCompletionSource<bool>();
            using (cts.Token.Register(() => timeOutCompleted.TrySetResult(true)))
            {
                if (task != await Task.WhenAny(task, timeOutCompleted.Task))
                {
                    throw new OperationCanceledException(
                        $"The requested task took longer than {timeOut} milliseconds to completed and timed out.",
                        cts.Token);
                }
            }
            // Awaiting here passes the task's result or exception on to the caller.
            return await task;
        }
    }
}
