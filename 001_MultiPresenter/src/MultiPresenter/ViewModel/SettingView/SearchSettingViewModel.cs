/*
 * Passes search options straight through to the shared IEU_SearchDev and IEU_EasyConnection
 * instances. Nothing is stored here, so each read returns the SDK's current value.
 */
using IEULite;

namespace MultiPresenter.ViewModel.SettingView
{
    class SearchSettingViewModel : ViewModelBase
    {
        public bool UseBroadcast
        {
            get { return IEU_SearchDev.sharedSearchDevice().isUsingBroadcast; }
            set { IEU_SearchDev.sharedSearchDevice().setUsingBroadcast(value); }
        }

        public bool UseConnectionList
        {
            get { return IEU_SearchDev.sharedSearchDevice().isUsingConnectionList; }
            set { IEU_SearchDev.sharedSearchDevice().setUsingConnectionList(value); }
        }

        public bool UseEasyConnection
        {
            get { return IEU_EasyConnection.sharedEasyConnection().isUsingEasyCon; }
            set { IEU_EasyConnection.sharedEasyConnection().setUsingEasyCon(value); }
        }
    }
}
