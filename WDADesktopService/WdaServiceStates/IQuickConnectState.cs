/*
 * A quick-connect notice state: UpdateUI puts the state's texts, buttons and visibility on the
 * notice window's view model; the parameter is the device name that QuickConnectStateManager holds.
 */
using WDADesktopService.ViewModels;

namespace WDADesktopService.WdaServiceStates
{
    public interface IQuickConnectState
    {
        void UpdateUI(MainWindowViewModel viewModel, object parameter);
    }
}
