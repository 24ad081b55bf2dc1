/*
 * Shows the connecting notice with the device name as the title, the localized connecting text and
 * a progress bar, and hides every button. Its 60-second display time is longer than the 5 or 30
 * seconds other states use.
 */
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class ConnectingState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            viewModel.Title = parameter as string;
            viewModel.IsTitleVisible = true;
            viewModel.Content = LanguageHelper.GetLanguage("IDS_Connecting");
            viewModel.IsContentVisible = true;
            viewModel.IsContentEmphasizeVisible = false;
            viewModel.IsProgressBarVisible = true;
            viewModel.NotificationVisibleSeconds = Constants.NotificationVisibleForConnectingSeconds;
            viewModel.IsMainWindowVisible = true;
            viewModel.IsConnectButtonVisible = false;
            viewModel.IsDismissButtonVisible = false;
            viewModel.IsOkButtonVisible = false;
            viewModel.IsDismissRebootButtonVisible = false;
            viewModel.IsRebootButtonVisible = false;
        }
    }
}
