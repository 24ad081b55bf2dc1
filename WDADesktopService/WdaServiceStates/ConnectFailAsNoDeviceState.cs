/*
 * Shows the connection error notice for 5 seconds, with the device name as the title (null if the
 * parameter is not a string), the localized error text, and no buttons or progress bar;
 * IsOkButtonVisible is not set, so it keeps its earlier value.
 */
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class ConnectFailAsNoDeviceState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            viewModel.Title = parameter as string;
            viewModel.IsTitleVisible = true;
            viewModel.Content = LanguageHelper.GetLanguage("IDS_ConnectError");
            viewModel.IsContentVisible = true;
            viewModel.IsContentEmphasizeVisible = false;
            viewModel.NotificationVisibleSeconds = Constants.NotificationVisibleGeneralIntervalSeconds;
            viewModel.IsMainWindowVisible = true;
            viewModel.IsConnectButtonVisible = false;
            viewModel.IsDismissButtonVisible = false;
            viewModel.IsProgressBarVisible = false;
            viewModel.IsDismissRebootButtonVisible = false;
            viewModel.IsRebootButtonVisible = false;
        }
    }
}
