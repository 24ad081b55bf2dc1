/*
 * Holds one shared current notice state and device name and applies them to a single view model
 * set through Initialize. Callers store a state with SetState, then call UpdateUI, which hands the
 * stored device name to that state's UpdateUI. UpdateUI and IsNotificationAllowed both read the
 * static view model, so Initialize must run first.
 */
using System;
using System.Windows.Threading;
using WDADesktopService.ViewModels;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace WDADesktopService.WdaServiceStates
{
    public class QuickConnectStateManager
    {
        private static QuickConnectStateManager instance = null;
        private IQuickConnectState state;
        private static object singletonObj = new object();
        private static object stateObj = new object();
        private string deviceName;
        /// <summary>
        /// Static, so every caller of GetInstance works with the view model given to the most
        /// recent Initialize call.
        /// </summary>
        private static MainWindowViewModel viewModel;

        public static void Initialize(MainWindowViewModel viewModel)
        {
           QuickConnectStateManager.viewModel = viewModel;
        }

        private QuickConnectStateManager()
        { }

        public static QuickConnectStateManager GetInstance()
        {
            // Checked once outside the lock and again inside it, so only the first caller to take
            // the lock creates the instance.
            if (instance == null)
            {
                lock (singletonObj)
                {
                    if (instance == null)
                    {
                        instance = new QuickConnectStateManager();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Get the current state
        /// </summary>
        /// <returns>The current state object</returns>
        public IQuickConnectState GetState()
        {
            return state;
        }

        public bool IsNotificationAllowed
        {
            get
            {
                var now = DateTimeOffset.Now;
                // Allowed when the current year is later than the dismissal year or the current
                // day of the year is later than the dismissal day; dismissing on day 100 blocks
                // pop-ups until day 101 of that year.
                bool isAllowed =  now.Year > viewModel.NotificationDismissTime.Year || now.DayOfYear > viewModel.NotificationDismissTime.DayOfYear;
                ModernLogging.Info(string.Format("Notification pop up is {0}. {1} vs {2}", isAllowed ? "allowed" : "not allowed", now, viewModel.NotificationDismissTime));
                return isAllowed;
            }
        }

        /// <summary>
        /// Set new state and the correspoinding info
        /// </summary>
        /// <param name="state"></param>
        /// <param name="deviceName"></param>
        public void SetState(IQuickConnectState state, string deviceName = null)
        {
            lock (stateObj)
            {
                this.state = state;

                // Prepare display device info string
                this.deviceName = deviceName;
            }
        }

        /// <summary>
        /// Update UI based on the new state and new device info
        /// </summary>
        public void UpdateUI()
        {
            // Throws NullReferenceException if SetState has never been called, because state is
            // still null.
            state.UpdateUI(viewModel, deviceName);
        }
    }
}
