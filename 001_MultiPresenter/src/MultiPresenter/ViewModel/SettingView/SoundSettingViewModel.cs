/*
 * Exposes the audio settings of the shared IEU_ITS object to the view. The device list is copied
 * once at construction, while every other property reads or writes the shared object directly, so
 * values changed elsewhere show on the next read.
 */
using IEULite;
using System.Collections.Generic;
using System.Linq;

namespace MultiPresenter.ViewModel.SettingView
{
    class SoundSettingViewModel : ViewModelBase
    {
        public SoundSettingViewModel()
        {
            // A snapshot: devices that appear later are not listed unless DeviceList is
            // reassigned.
            DeviceList = IEU_ITS.sharedITS().audioDevices.ToList();
        }

        public bool TransmitSound
        {
            get { return IEU_ITS.sharedITS().enabledAudio; }
            set { IEU_ITS.sharedITS().setEnabledAudio(value); }
        }

        public const string DeviceListPropertyName = "DeviceList";
        private List<string> _deviceList = null;
        public List<string> DeviceList
        {
            get
            {
                return _deviceList;
            }

            set
            {
                if (_deviceList == value)
                {
                    return;
                }

                _deviceList = value;
                RaisePropertyChanged(DeviceListPropertyName);
            }
        }

        public const string SelectedDeviceIndexPropertyName = "SelectedDeviceIndex";
        public int SelectedDeviceIndex
        {
            get { return IEU_ITS.sharedITS().indexOfSelectedAudioDevice; }
            // Calls setAudioDeviceAtIndex and notifies only when the index differs from the shared
            // object's current one.
            set
            {
                if (IEU_ITS.sharedITS().indexOfSelectedAudioDevice == value)
                {
                    return;
                }

                IEU_ITS.sharedITS().setAudioDeviceAtIndex(value);
                RaisePropertyChanged(SelectedDeviceIndexPropertyName);
            }
        }

        /// <summary>
        /// Does no clamping against MinAudioLatency or MaxAudioLatency and raises no change
        /// notification; an unchanged value skips the call.
        /// </summary>
        public int LatencyValue
        {
            get { return IEU_ITS.sharedITS().audioLatency; }
            set
            {
                if (IEU_ITS.sharedITS().audioLatency == value)
                {
                    return;
                }

                IEU_ITS.sharedITS().setAudioLatency(value);
            }
        }

        public int MaxAudioLatency
        {
            get { return IEU_ITS.sharedITS().maxAudioLatency; }
        }

        public int MinAudioLatency
        {
            get { return IEU_ITS.sharedITS().minAudioLatency; }
        }

        public int DefaultAudioLatency
        {
            get { return IEU_ITS.sharedITS().defaultAudioLatency; }
        }
    }
}
