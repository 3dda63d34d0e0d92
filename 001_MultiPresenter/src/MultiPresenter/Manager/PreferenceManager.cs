/*
 * Exposes the application's persisted user settings as typed properties on a single shared
 * instance. Before any setting is read, the constructor repairs an unreadable per-user
 * configuration file and migrates values from an earlier settings file when the stored flag asks
 * for it. Property setters change only the in-memory settings. Nothing reaches disk until Save is
 * called, so callers that need a value persisted must call Save afterwards. Window position is
 * kept as an invariant-culture "x,y" string, and the UI-guide flags are keyed by App.GuideType.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows;
using MultiPresenter.Properties;

namespace MultiPresenter.Manager
{
    internal class PreferenceManager
    {
        private static PreferenceManager sManager = new PreferenceManager();
        #region Constructor
        private PreferenceManager()
        {
            // Must run before Settings.Default is first touched. Otherwise the settings object
            // would try to load the damaged file that CheckSettings deletes.
            CheckSettings();
            if (Properties.Settings.Default.UpgradeRequired)
            {
                // Upgrade pulls values from the settings of a previous application version. The
                // flag is then cleared and saved, so the migration happens only once per new
                // configuration file.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
        }

        public static PreferenceManager SharedPreference()
        {
            return sManager;
        }

        /// <summary>
        /// Opening the per-user configuration is only a probe: the result is discarded, and a parse
        /// failure is what this method is looking for.
        /// </summary>
        private void CheckSettings()
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException e)
            {
                // The exception may not carry the file path itself, so the path is taken from a
                // nested configuration exception when the outer one has none.
                string filename = e.Filename;
                if (String.IsNullOrEmpty(filename))
                {
                    // Bad config 
                    var aInner = e.InnerException as ConfigurationErrorsException;
                    if (aInner != null && !String.IsNullOrEmpty(aInner.Filename))
                    {
                        filename = aInner.Filename;
                    }
                }

                if (String.IsNullOrEmpty(filename))
                {
                    return; /* Nothing we can do */
                }

                if (System.IO.File.Exists(filename))
                {
                    var fileInfo = new FileInfo(filename);
                    // The watcher is created before the delete so it already exists if the file
                    // lingers and a wait is needed.
                    var watcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name);

                    // Occurs for bad-xml
                    System.IO.File.Delete(filename);

                    // Check if file still exists 
                    if (System.IO.File.Exists(filename))
                    {
                        // Bad permission, wait until deleted. 
                        watcher.WaitForChanged(WatcherChangeTypes.Deleted);
                    }
                    // WaitForChanged is called without a timeout, so if the file is never removed
                    // the constructor blocks here.
                    watcher.Dispose();
                }
            }
        }

        /// <summary>
        /// The only method that writes settings to disk. Every property setter relies on it being
        /// called later.
        /// </summary>
        public void Save()
        {
            Properties.Settings.Default.Save();
        }
        #endregion

        public bool UserAcceptedToEula
        {
            get { return Properties.Settings.Default.UserAcceptedToEula; }
            set
            {
                Properties.Settings.Default.UserAcceptedToEula = value;
            }
        }

        #region General
        public Point? WindowPosition
        {
            get
            {
                try
                {
                    // Any failure to parse the stored string yields null rather than an exception,
                    // so callers must handle a missing position.
                    return Point.Parse(Properties.Settings.Default.WindowPosition);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            set
            {
                if (value.HasValue)
                {
                    // Invariant culture keeps the decimal point a dot. Example: X=120.5, Y=40 is
                    // stored as "120.5,40", which Point.Parse reads back regardless of the user's
                    // locale.
                    Properties.Settings.Default.WindowPosition = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", value.Value.X, value.Value.Y);
                }
            }
        }

        public int HttpPort
        {
            get
            {
                return Properties.Settings.Default.HttpPort;
            }
            set
            {
                Properties.Settings.Default.HttpPort = value;
            }
        }

        public bool WindowAlwaysOnTop
        {
            get
            {
                return Properties.Settings.Default.WindowAlwaysOnTop;
            }
            set
            {
                Properties.Settings.Default.WindowAlwaysOnTop = value;
            }
        }

        public bool CheckLatestVersion
        {
            get
            {
                return Properties.Settings.Default.CheckLatestVersion;
            }
            set
            {
                Properties.Settings.Default.CheckLatestVersion = value;
            }
        }

        public DateTime LastUpdateCheckDate
        {
            get
            {
                return Properties.Settings.Default.LastUpdateCheckDate;
            }
            set
            {
                Properties.Settings.Default.LastUpdateCheckDate = value;
            }
        }

        public int ConnectionTabIndex
        {
            get
            {
                return Properties.Settings.Default.ConnectionTabIndex;
            }
            set
            {
                Properties.Settings.Default.ConnectionTabIndex = value;
            }
        }

        public bool ShowQRAfterConnection
        {
            get
            {
                return Properties.Settings.Default.ShowQRAfterConnection;
            }
            set
            {
                Properties.Settings.Default.ShowQRAfterConnection = value;
            }
        }
        #endregion

        #region UIGuide
        /// <summary>
        /// Guide types not listed below report false, as if never shown.
        /// </summary>
        public bool IsShowedUIGuide(App.GuideType guideType)
        {
            switch (guideType)
            {
                case App.GuideType.SELECT_DEVICE:
                    return Properties.Settings.Default.UIGuideSelectDeviceShowed;
                case App.GuideType.PIN_CODE:
                    return Properties.Settings.Default.UIGuidePinCodeShowed;
                case App.GuideType.IP_ADDRESS:
                    return Properties.Settings.Default.UIGuideIPAddressShowed;
                case App.GuideType.MENU:
                    return Properties.Settings.Default.UIGuideMenuShowed;
            }

            return false;
        }

        /// <summary>
        /// Guide types not listed are ignored silently. Like the other setters, this does not save.
        /// </summary>
        public void SetShowedUIGuide(App.GuideType guideType, bool isShowed)
        {
            switch (guideType)
            {
                case App.GuideType.SELECT_DEVICE:
                    Properties.Settings.Default.UIGuideSelectDeviceShowed = isShowed;
                    return;
                case App.GuideType.PIN_CODE:
                    Properties.Settings.Default.UIGuidePinCodeShowed = isShowed;
                    return;
                case App.GuideType.IP_ADDRESS:
                    Properties.Settings.Default.UIGuideIPAddressShowed = isShowed;
                    return;
                case App.GuideType.MENU:
                    Properties.Settings.Default.UIGuideMenuShowed = isShowed;
                    return;
            }
        }
        #endregion

        #region SideMenu
        public bool SideMenuSnapToLeft
        {
            get
            {
                return Properties.Settings.Default.SideMenuSnapToLeft;
            }
            set
            {
                Properties.Settings.Default.SideMenuSnapToLeft = value;
            }
        }

        public double SideMenuVerticalPosition
        {
            get
            {
                return Properties.Settings.Default.SideMenuVerticalPosition;
            }
            set
            {
                Properties.Settings.Default.SideMenuVerticalPosition = value;
            }
        }
        #endregion
    }
}
