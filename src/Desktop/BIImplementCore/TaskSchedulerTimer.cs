/*
 * Runs a callback once after a delay, using Task.Delay on its own cancellation token. Dispose
 * cancels that token, and NotOnCanceled then stops the callback from running if the delay has not
 * finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace BusinessIntelligenceCollection.Collection
{
    internal sealed class TaskSchedulerTimer : System.Threading.CancellationTokenSource, IDisposable
    {
        internal TaskSchedulerTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task
                .Delay(dueTime, Token)
                .ContinueWith((t, s) =>
                {
                    Tuple<TimerCallback, object> tuple = (Tuple<TimerCallback, object>)s;
                    tuple.Item1.Invoke(tuple.Item2);
                }, state: Tuple.Create(callback, state),
                    System.Threading.CancellationToken.None,
                    TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default
                );
        }


        public void Dispose()
        {
            Cancel();
        }
    }

}
