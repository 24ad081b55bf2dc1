/*
 * Shows the restart-needed notice: the title and normal content are hidden, the localized restart
 * text goes in the emphasized area, and the Reboot and Dismiss-reboot buttons appear, for 30
 * seconds. After making the window visible it records the same telemetry time key the ready state
 * records.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class PendingRebootState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            viewModel.IsConnectButtonVisible = false;
            viewModel.IsDismissButtonVisible = false;
            viewModel.IsOkButtonVisible = false;
            viewModel.IsProgressBarVisible = false;
            viewModel.IsTitleVisible = false;
            viewModel.IsContentVisible = false;
            viewModel.IsContentEmphasizeVisible = true;
            viewModel.Content = LanguageHelper.GetLanguage("IDS_Restart_Content");
            viewModel.IsRebootButtonVisible = true;
            viewModel.IsDismissRebootButtonVisible = true;

            viewModel.NotificationVisibleSeconds = Constants.NotificationVisibleForPendingRebootSeconds;
            viewModel.IsMainWindowVisible = true;

            TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", false);
        }
    }
}
