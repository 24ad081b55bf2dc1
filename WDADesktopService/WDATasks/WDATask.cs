/*
 * Base for background tasks. When StartTask is called in the Created state, an optional action
 * runs once on a new Task, and Status tracks the lifecycle. Subclasses override StartTask and
 * StopTask and call the base versions.
 */
using System;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace WDADesktopService.WDATasks
{
    public class WDATask
    {
        private Action taskAction;

        public WDATask()
        {
            this.LocalSettingName = string.Empty;
            this.Status = TaskStatus.Created;

            this.TaskOption = TaskCreationOptions.None;
            this.taskAction = null;
        }

        public string LocalSettingName { get; set; }

        public TaskStatus Status { get; private set; }

        public TaskCreationOptions TaskOption { private get; set; }

        /// <summary>
        /// Write-only. It cannot be replaced while Status is Running.
        /// </summary>
        public Action TaskAction
        {
            set
            {
                if (TaskStatus.Running == this.Status)
                {
                    throw new InvalidOperationException();
                }
                this.taskAction = value;
            }
        }

        private Task InternalTask { get; set; }

        /// <summary>
        /// Acts only when Status is Created, so after StopTask a later StartTask does nothing here.
        /// Status becomes Running even when no action was set.
        /// </summary>
        public virtual void StartTask()
        {
            if (TaskStatus.Created == this.Status)
            {
                // Set before the action starts, so a fault the action reports is not overwritten
                this.Status = TaskStatus.Running;
                if (null != this.taskAction)
                {
                    this.InternalTask = new Task(() =>
                    {
                        try
                        {
                            this.taskAction();
                        }
                        catch (Exception ex)
                        {
                            this.Status = TaskStatus.Faulted;
                            ModernLogging.Error(string.Format("{0} run in exception. {1}", this.LocalSettingName, ex));
                        }
                    }, this.TaskOption);

                    this.InternalTask.Start();
                }
            }
        }

        /// <summary>
        /// Does not cancel the action. Status becomes Canceled at once, and a background thread
        /// waits for the action, disposes it, then sets RanToCompletion.
        /// </summary>
        public virtual void StopTask()
        {
            this.Status = TaskStatus.Canceled;
            if (null != this.InternalTask)
            {
                Task.Run(() =>
                {
                    var internalTask = this.InternalTask;
                    internalTask.Wait();
                    internalTask.Dispose();
                    if (TaskStatus.Running != this.Status)
                    {
                        this.Status = TaskStatus.RanToCompletion;
                    }
                });
            }
        }
    }
}
