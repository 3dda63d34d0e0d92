/*
 * A device list row that adds a numeric device type and a favorite flag; a real change to
 * IsFavorite notifies bindings and then passes DeviceInfo to the shared search manager's add or
 * remove favorite call.
 */
using MultiPresenter.Manager;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    class DeviceInfoListItem : DeviceListItem
    {
        public int DeviceType { get; set; }

        public const string IsFavoritePropertyName = "IsFavorite";
        bool _isFavorite = false;
        public bool IsFavorite {
            get {
                return _isFavorite;
            }
            set {
                if (_isFavorite == value) {
                    return;
                }
                _isFavorite = value;
                RaisePropertyChanged(IsFavoritePropertyName);

                if (value) {
                    MP_SearchManager.SharedManager().AddFavoriteDevice(DeviceInfo);
                } else {
                    MP_SearchManager.SharedManager().RemoveFavoriteDevice(DeviceInfo);
                }
            }
        }
    }
}
