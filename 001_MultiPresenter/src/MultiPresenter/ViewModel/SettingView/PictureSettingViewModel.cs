/*
 * Passes picture settings straight through to the shared IEU_ITS instance: each getter reads from
 * it and each setter writes to it, and the default values are exposed read-only. The always-on-top
 * choice is kept in the preferences instead and saved on every change. None of the setters raise
 * PropertyChanged.
 */
using IEULite;
using MultiPresenter.Manager;

namespace MultiPresenter.ViewModel.SettingView
{
    class PictureSettingViewModel : ViewModelBase
    {
        public int ImageQuality
        {
            get { return IEU_ITS.sharedITS().imageQuality; }
            set { IEU_ITS.sharedITS().setImageQuality(value); }
        }

        public int DefaultImageQuality
        {
            get { return IEU_ITS.sharedITS().defaultImageQuality; }
        }

        public int MaxFrameRate
        {
            get { return IEU_ITS.sharedITS().maxCaptureRate; }
            set { IEU_ITS.sharedITS().setMaxCaptureRate(value); }
        }

        public int DefaultMaxCaptureRate
        {
            get { return IEU_ITS.sharedITS().maxCaptureRateDefault; }
        }

        public bool UseWindowsAero
        {
            get { return IEU_ITS.sharedITS().captureWindowsAero; }
            set { IEU_ITS.sharedITS().setCaptureWindowsAero(value); }
        }

        public bool WindowAlwaysOnTop
        {
            get { return PreferenceManager.SharedPreference().WindowAlwaysOnTop; }
            set
            {
                PreferenceManager.SharedPreference().WindowAlwaysOnTop = value;
                PreferenceManager.SharedPreference().Save();
            }
        }
    }
}
