/*
 * Carries one completion from the native library to the caller: the result and device handles, the
 * function id, the error id and the result code, plus the delegate waiting for it. IEU_PJC builds
 * it in its callback and calls notifyComplete. That method refreshes device names for name-related
 * functions, then passes this object to the delegate's didReceivePjcResult through IEULiteSDK's
 * beginInvoke. The device property maps the device handle back to a registered IEU_Device through
 * the PJC_HANDLE attribute, and the finalizer returns the native result memory to the library.
 */
using System;
using System.Linq;

namespace IEULite
{
    public class IEU_PJCResult
    {
        /// <summary>
        /// Native handle of the result itself; the finalizer frees it.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Native handle of the device this result belongs to, compared with each device's
        /// PJC_HANDLE attribute.
        /// </summary>
        private IntPtr _handlePJ;
        private FuncId _funcId;
        private int _errorId;
        private int _result;
        private IEU_PJCDelegate pjcDelegate;

        internal IEU_PJCResult(IEU_PJCDelegate pjcDelegate, IntPtr handle, IntPtr handlePJ, FuncId funcId, int errorId, int result)
        {
            this.pjcDelegate = pjcDelegate;
            _handle = handle;
            _handlePJ = handlePJ;
            _funcId = funcId;
            _errorId = errorId;
            _result = result;
        }

        /// <summary>
        /// The native result is freed only here, after this object is no longer reachable and the
        /// finalizer runs.
        /// </summary>
        ~IEU_PJCResult()
        {
            IEU_PJC.sharedPJC().deleteResult(_handle);
        }

        internal void notifyComplete()
        {
            // Names are refreshed before dispatch, so the delegate already sees the updated device
            // names.
            updateDevice();
            DelegateCall work = new DelegateCall(pjcDelegate.didReceivePjcResult);
            // didReceivePjcResult is invoked through the SDK's beginInvoke rather than called
            // directly from the native callback, with this object as its only argument.
            IEULiteSDK.sharedSDK().beginInvoke(work, new object[] {this});
        }

        public IEU_Device device
        {
            get
            {
                // The IntPtr goes through long to ulong so its bit pattern compares equal to the
                // ulong handle stored on the device.
                ulong handlePJ = (ulong)(long)_handlePJ;
                // Each devices access builds a new array; a zero handle, or a handle no registered
                // device carries, yields null.
                int count = IEU_PJC.sharedPJC().devices.Count();
                if(handlePJ != 0UL)
                {
                    for (int i=0; i<count; i++)
                    {
                         IEU_Device device = IEU_PJC.sharedPJC().devices.ElementAt(i);
                        if(device.handle(IEU_PJC.PJC_HANDLE)==handlePJ)
                        {
                            return device;
                        }
                    }
                }
                return null;
            }
        }


        public FuncId functionId
        {
            get
            {
                return _funcId;
            }
        }


        public int errorId
        {
            get
            {
                return _errorId;
            }
        }


        public int result
        {
            get
            {
                return _result;
            }
        }

        /// <summary>
        /// Sets the name of every registered device from its deviceName, not only the device in
        /// this result.
        /// </summary>
        void updateDeviceName()
        {
            IEU_Device[] devices = null;
            devices = IEU_PJC.sharedPJC().devices;

            int count = devices.Count();
            for (int i=0; i<count; i++)
            {
                IEU_Device device = devices.ElementAt(i);
                device.setName(device.deviceName);
            }
        }

        /// <summary>
        /// Only GET_ALL_INFO_MULTI, GET_ALL_INFO_ALL_PJ and GET_NAME refresh names;
        /// _PJC_FNC_SET_NAME and every other id leave devices unchanged.
        /// </summary>
        void updateDevice()
        {
            switch(_funcId)
            {
                case FuncId.PJC_FNC_GET_ALL_INFO_MULTI:
                updateDeviceName();break;
                case FuncId.PJC_FNC_GET_ALL_INFO_ALL_PJ:
                updateDeviceName();break;
                case FuncId._PJC_FNC_SET_NAME:
                ;break;
                case FuncId.PJC_FNC_GET_NAME:
                updateDeviceName();break;
                default:
                return;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of the text against the enum member names; for example,
        /// "PJC_FNC_GET_NAME" gives PJC_FNC_GET_NAME. Unmatched text gives PJC_FNC_NOT_DEFINED, and
        /// a null string throws on the first Equals call.
        /// </summary>
        internal static FuncId getFuncIdFromStrFuncId(string strFuncId)
        {
            FuncId funcId = FuncId.PJC_FNC_NOT_DEFINED;
            if (strFuncId.Equals("PJC_FNC_ID_EXIT"))
            {
                funcId = FuncId.PJC_FNC_ID_EXIT;
            }
            else if (strFuncId.Equals("PJC_FNC_NOT_RUN"))
            {
                funcId = FuncId.PJC_FNC_NOT_RUN;
            }
            else if (strFuncId.Equals("PJC_FNC_POWER_ON"))
            {
                funcId = FuncId.PJC_FNC_POWER_ON;
            }
            else if (strFuncId.Equals("PJC_FNC_POWER_OFF"))
            {
                funcId = FuncId.PJC_FNC_POWER_OFF;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_BASIC_INFO"))
            {
                funcId = FuncId.PJC_FNC_GET_BASIC_INFO;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_MODEL_INFO"))
            {
                funcId = FuncId.PJC_FNC_GET_MODEL_INFO;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_ERR_STATE"))
            {
                funcId = FuncId.PJC_FNC_GET_ERR_STATE;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_ALL_INFO"))
            {
                funcId = FuncId.PJC_FNC_GET_ALL_INFO;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_ALL_INFO_MULTI"))
            {
                funcId = FuncId.PJC_FNC_GET_ALL_INFO_MULTI;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_ALL_INFO_ALL_PJ"))
            {
                funcId = FuncId.PJC_FNC_GET_ALL_INFO_ALL_PJ;
            }
            else if (strFuncId.Equals("_PJC_FNC_SET_NAME"))
            {
                funcId = FuncId._PJC_FNC_SET_NAME;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_NAME"))
            {
                funcId = FuncId.PJC_FNC_GET_NAME;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_PJID"))
            {
                funcId = FuncId.PJC_FNC_GET_PJID;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_SRC_LIST"))
            {
                funcId = FuncId.PJC_FNC_GET_SRC_LIST;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_SRC_NAME"))
            {
                funcId = FuncId.PJC_FNC_GET_SRC_NAME;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_ALL_SRC"))
            {
                funcId = FuncId.PJC_FNC_GET_ALL_SRC;
            }
            else if (strFuncId.Equals("PJC_FNC_CHG_SRC"))
            {
                funcId = FuncId.PJC_FNC_CHG_SRC;
            }
            else if (strFuncId.Equals("PJC_FNC_INC_VOLUME"))
            {
                funcId = FuncId.PJC_FNC_INC_VOLUME;
            }
            else if (strFuncId.Equals("PJC_FNC_DEC_VOLUME"))
            {
                funcId = FuncId.PJC_FNC_DEC_VOLUME;
            }
            else if (strFuncId.Equals("PJC_FNC_SET_VOLUME"))
            {
                funcId = FuncId.PJC_FNC_SET_VOLUME;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_VOLUME"))
            {
                funcId = FuncId.PJC_FNC_GET_VOLUME;
            }
            else if (strFuncId.Equals("PJC_FNC_MUTE_SOUND"))
            {
                funcId = FuncId.PJC_FNC_MUTE_SOUND;
            }
            else if (strFuncId.Equals("PJC_FNC_RESUME_SOUND"))
            {
                funcId = FuncId.PJC_FNC_RESUME_SOUND;
            }
            else if (strFuncId.Equals("PJC_FNC_MUTE_PICTURE"))
            {
                funcId = FuncId.PJC_FNC_MUTE_PICTURE;
            }
            else if (strFuncId.Equals("PJC_FNC_FREEZE_PICTURE"))
            {
                funcId = FuncId.PJC_FNC_FREEZE_PICTURE;
            }
            else if (strFuncId.Equals("PJC_FNC_RESUME_PICTURE"))
            {
                funcId = FuncId.PJC_FNC_RESUME_PICTURE;
            }
            else if (strFuncId.Equals("PJC_FNC_GET_PANEL_SIZE"))
            {
                funcId = FuncId.PJC_FNC_GET_PANEL_SIZE;
            }
            else if (strFuncId.Equals("PJC_FNC_IEU_START"))
            {
                funcId = FuncId.PJC_FNC_IEU_START;
            }
            else if (strFuncId.Equals("PJC_FNC_IEU_STOP"))
            {
                funcId = FuncId.PJC_FNC_IEU_STOP;
            }
            else if (strFuncId.Equals("PJC_FNC_IEU_GET_STATE"))
            {
                funcId = FuncId.PJC_FNC_IEU_GET_STATE;
            }
            else if (strFuncId.Equals("PJC_FNC_IEU_SET_STATE"))
            {
                funcId = FuncId.PJC_FNC_IEU_SET_STATE;
            }
            return funcId;
        }

        /// <summary>
        /// Matches didReceivePjcResult so that method can be wrapped and handed to beginInvoke.
        /// </summary>
        private delegate bool DelegateCall(IEU_PJCResult result);
        /// <summary>
        /// Members take ordinals from 0 upward in declaration order; PJC_FNC_NOT_DEFINED comes last
        /// and marks text that was not recognised.
        /// </summary>
        public enum FuncId
        {
            // PJC specific function
            PJC_FNC_ID_EXIT,
            PJC_FNC_NOT_RUN,
            PJC_FNC_POWER_ON,
            PJC_FNC_POWER_OFF,
            PJC_FNC_GET_BASIC_INFO,
            PJC_FNC_GET_MODEL_INFO,
            PJC_FNC_GET_ERR_STATE,
            PJC_FNC_GET_ALL_INFO,
            PJC_FNC_GET_ALL_INFO_MULTI,
            PJC_FNC_GET_ALL_INFO_ALL_PJ,
            _PJC_FNC_SET_NAME,
            PJC_FNC_GET_NAME,
            PJC_FNC_GET_PJID,
            PJC_FNC_GET_SRC_LIST,
            PJC_FNC_GET_SRC_NAME,
            PJC_FNC_GET_ALL_SRC,
            PJC_FNC_CHG_SRC,
            PJC_FNC_INC_VOLUME,
            PJC_FNC_DEC_VOLUME,
            PJC_FNC_SET_VOLUME,
            PJC_FNC_GET_VOLUME,
            PJC_FNC_MUTE_SOUND,
            PJC_FNC_RESUME_SOUND,
            PJC_FNC_MUTE_PICTURE,
            PJC_FNC_FREEZE_PICTURE,
            PJC_FNC_RESUME_PICTURE,
            PJC_FNC_GET_PANEL_SIZE,
            PJC_FNC_IEU_START,
            PJC_FNC_IEU_STOP,
            PJC_FNC_IEU_GET_STATE,
            PJC_FNC_IEU_SET_STATE,
            PJC_FNC_NOT_DEFINED
        }
    }
}
