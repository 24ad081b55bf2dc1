/*
 * Checks WDATask's lifecycle on one task. StartTask runs TaskAction and reports Running, and a
 * second StartTask does not run it again. TaskAction cannot be replaced once started. StopTask
 * reports Canceled at once, yet the status becomes RanToCompletion when the blocked action
 * returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WDADesktopService.WDATasks;
using Xunit;

namespace WDADesktopService.Tests
{
    /// <summary>
    /// The lifecycle that the task engine runs every task by.
    /// </summary>
    public class WDATaskTests
    {
        [Fact]
        public void TaskRunsOnceAndStopsAfterItsActionEnds()
        {
            int runs = 0;
            using (var started = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var task = new WDATask { LocalSettingName = "TestTask" };
                // The two events hold the action mid-run so its status can be inspected before it
                // ends.
                task.TaskAction = () =>
                {
                    Interlocked.Increment(ref runs);
                    started.Set();
                    release.Wait();
                };

                task.StartTask();
                Assert.Equal(TaskStatus.Running, task.Status);
                Assert.True(started.Wait(TimeSpan.FromSeconds(10)));

                task.StartTask();
                Assert.Throws<InvalidOperationException>(() => task.TaskAction = () => { });

                task.StopTask();
                Assert.Equal(TaskStatus.Canceled, task.Status);

                release.Set();
                // Completion is reported asynchronously after release, so the status is polled for
                // up to 10 seconds.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (task.Status != TaskStatus.RanToCompletion && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }

                Assert.Equal(TaskStatus.RanToCompletion, task.Status);
                Assert.Equal(1, runs);
            }
        }
    }
}
