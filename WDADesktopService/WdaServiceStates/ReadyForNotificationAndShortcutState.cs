/*
 * Shows the ready-to-connect notice of ReadyForNotificationAndShortcutState: the device name as
 * the title, the localized ready text, Connect and Dismiss buttons and a 30-second display time.
 * The window is made visible and the telemetry time recorded before the OK, progress bar and
 * reboot controls are hidden, so those four settings change while the window is already showing.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class ReadyForNotificationAndShortcutState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            viewModel.Title = parameter as string;
            viewModel.IsTitleVisible = true;
            viewModel.Content = LanguageHelper.GetLanguage("IDS_ReadyToConnect");
            viewModel.IsContentVisible = true;
            viewModel.IsContentEmphasizeVisible = false;
            viewModel.IsConnectButtonVisible = true;
            viewModel.IsDismissButtonVisible = true;

            viewModel.NotificationVisibleSeconds = Constants.NotificationVisibleForReadyToConnectSeconds;
            viewModel.IsMainWindowVisible = true;

            TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", false);
            viewModel.IsOkButtonVisible = false;
            viewModel.IsProgressBarVisible = false;
            viewModel.IsDismissRebootButtonVisible = false;
            viewModel.IsRebootButtonVisible = false;
        }
    }
}
