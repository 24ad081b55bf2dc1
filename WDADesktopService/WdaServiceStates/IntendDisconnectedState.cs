/*
 * Leaves the view model untouched, so the notice stays as the previous state left it.
 */
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public class IntendDisconnectedState : IQuickConnectState
    {
        public void UpdateUI(MainWindowViewModel viewModel, object parameter)
        {
        }
    }
}
