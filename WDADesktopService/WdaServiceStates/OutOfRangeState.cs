/*
 * Clears the title and content and hides the notice window; all other view-model settings keep
 * their values.
 */
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class OutOfRangeState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
            // Hide the message window
            viewModel.Title = null;
            viewModel.Content = null;
            viewModel.IsMainWindowVisible = false;
        }
    }
}
