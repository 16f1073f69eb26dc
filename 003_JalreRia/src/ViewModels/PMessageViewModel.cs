/*
 * Holds one catastrophe message received through Prism navigation and sends it back to the main
 * view for editing. OnNavigatedTo takes the message from the SHOW_NAVIGATION_PARAMETER entry.
 * EditCommand then navigates PMainViewContentRegion to PMainView and passes the same object under
 * EDIT_NAVIGATION_PARAMETER.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Shows the message of one message window. Edit hands the message, with its window index,
    /// back to the main view.
    /// </summary>
    public class PMessageViewModel : BindableBase, INavigationAware
    {
        private IRegionManager _regionManager;

        private CatastropheMessage _message;
        public CatastropheMessage Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public DelegateCommand EditCommand { get; private set; }

        public PMessageViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // No CanExecute is given, so the command is always enabled; EditExecute checks for
            // null instead.
            EditCommand = new DelegateCommand(EditExecute);
        }

        private void EditExecute()
        {
            // Until the first navigation delivers a message, Message is null and Edit sends
            // nothing.
            if (Message != null)
            {
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add(CatastropheMessage.EDIT_NAVIGATION_PARAMETER, Message);
                _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameters);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing entry, or one of another type, keeps the previously shown message.
            CatastropheMessage message = navigationContext.Parameters[CatastropheMessage.SHOW_NAVIGATION_PARAMETER] as CatastropheMessage;
            if (message != null)
            {
                Message = message;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true reuses this instance, so a later message replaces the current one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
