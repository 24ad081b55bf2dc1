/*
 * Sets the title to the device name and the content to the localized connected text but hides the
 * window; buttons, progress bar and display time keep their earlier values.
 */
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class ConnectedState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            viewModel.Title = parameter as string;
            viewModel.IsTitleVisible = true;
            viewModel.Content = LanguageHelper.GetLanguage("IDS_Connected");
            viewModel.IsContentVisible = true;
            viewModel.IsContentEmphasizeVisible = false;
            viewModel.IsMainWindowVisible = false;
        }
    }
}
