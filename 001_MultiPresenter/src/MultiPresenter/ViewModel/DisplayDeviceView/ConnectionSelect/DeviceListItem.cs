/*
 * Row types for the device lists. DeviceListItem holds display strings and the IEU_Device, and its
 * IsSelected setter notifies bindings before telling the shared search manager to select or
 * unselect that device. FavoriteListItem applies the same pattern to favorites, and
 * HistoryListItem adds a last connection date string.
 */
using MultiPresenter.Manager;

namespace MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect
{
    class DeviceListItem : ViewModelBase
    {
        public string DeviceName { get; set; }

        public string IPAddress { get; set; }

        public string Resolution { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// The device object handed to the search manager whenever the selection or favorite flag
        /// changes; it is passed as is, with no null check.
        /// </summary>
        public IEULite.IEU_Device DeviceInfo { get; set; }

        public bool IsAvailable { get; set; }

        public const string IsSelectedPropertyName = "IsSelected";
        bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Returning on an unchanged value stops a repeated assignment, such as a binding
                // writing back the same state, from notifying or calling the manager again.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(IsSelectedPropertyName);

                if (value)
                {
                    MP_SearchManager.SharedManager().SelectDevice(DeviceInfo);
                }
                else
                {
                    MP_SearchManager.SharedManager().UnselectDevice(DeviceInfo);
                }
            }
        }
    }

    class FavoriteListItem : DeviceListItem
    {
        public const string IsFavoritePropertyName = "IsFavorite";
        bool _isFavorite = false;
        public bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                // Same guard as IsSelected: only a real change reaches AddFavoriteDevice or
                // RemoveFavoriteDevice.
                if (_isFavorite == value)
                {
                    return;
                }
                _isFavorite = value;
                RaisePropertyChanged(IsFavoritePropertyName);

                if (value)
                {
                    MP_SearchManager.SharedManager().AddFavoriteDevice(DeviceInfo);
                }
                else
                {
                    MP_SearchManager.SharedManager().RemoveFavoriteDevice(DeviceInfo);
                }
            }
        }
    }

    class HistoryListItem : DeviceListItem
    {
        public string LastConnectionDate { get; set; }
    }
}
