/*
 * Keeps per-session UI state, such as selected tab indexes and the IP address being searched, in
 * one shared instance. Nothing here is written to settings, so all values reset on every launch.
 */
namespace MultiPresenter.Manager
{
    /// <summary>
    /// Temporary condition controller after starting application.
    /// </summary>
    internal class RuntimeStatusManager
    {
        private static RuntimeStatusManager sManager = new RuntimeStatusManager();

        #region Constructor
        private RuntimeStatusManager()
        {
            this.TargetDeviceTabIndex = 0;
            this.SettingTabIndex = 0;
        }

        public static RuntimeStatusManager SharedManager()
        {
            return sManager;
        }
        #endregion

        public int TargetDeviceTabIndex { get; set; }

        public int SettingTabIndex { get; set; }

        public int ConnectionListTabIndex { get; set; }

        /// <summary>
        /// Null until a caller assigns it. ConnectionListTabIndex, which the constructor does not
        /// set, starts at the int default of 0.
        /// </summary>
        public string SearchingIPAddress { get; set; }
    }
}
