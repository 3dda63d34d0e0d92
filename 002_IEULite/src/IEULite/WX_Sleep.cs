/*
 * Lets callers forbid or permit system sleep through the native library while a static flag tracks
 * the current state, so the native call is made only when the state would change.
 */
using System.Runtime.InteropServices;

namespace IEULite
{
	public class WX_Sleep
	{
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WX_Sleep_forbidSleepingLowLevel(); 
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WX_Sleep_permitSleepingLowLevel();

        static WX_Sleep _instance = null;

		private WX_Sleep()
		{
		}

		public static WX_Sleep sharedSleep()
		{
            if(_instance != null) {
                return _instance;
            }
			return _instance = new WX_Sleep();
		}

        static bool _permitSleeping = true;

        /// <summary>
        /// Returns false without a native call when sleep is already forbidden. The flag turns
        /// false only if the native call returns nonzero, while permitSleeping sets it back to true
        /// whatever its native call returns.
        /// </summary>
        public bool forbidSleeping()
        {
            bool result = false;
			if (_permitSleeping) {
                result = WX_Sleep_forbidSleepingLowLevel() != 0;
                _permitSleeping = !result;
            }
            return result;
        }
        public bool permitSleeping()
        {
            bool result = false;
			if (!_permitSleeping) {
                result = WX_Sleep_permitSleepingLowLevel() != 0;
                _permitSleeping = true;
            }
            return result;
        }

	}
}
