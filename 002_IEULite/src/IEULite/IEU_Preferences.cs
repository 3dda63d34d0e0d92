/*
 * Connects a native preferences library to the current user's registry. A single shared instance
 * is used: startup calls the native init, builds eight delegates that forward native save and load
 * requests for integers, booleans, strings and binary blobs to the matching saveData or loadData
 * overloads, then registers them with the native side. Each overload opens, under
 * HKEY_CURRENT_USER, the subkey given to setRegistrySubkey. Until that subkey is set, saves do
 * nothing and loads return the caller's default. objectToBinary and binaryToObject turn objects
 * into byte arrays and back.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace IEULite {
    internal class IEU_Preferences {
        // Callback (Native to C#)
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void RequestToSaveInteger(string key, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate void RequestToSaveBinary(string key, byte* value, int size);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void RequestToSaveBoolean(string key, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void RequestToSaveString(string key, string value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int RequestToLoadInteger(string key, int defaultValue);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int RequestToLoadBinary(string key, byte *value, int size);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int RequestToLoadBoolean(string key, int defaultValue);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate string RequestToLoadString(string key, string defaultValue);
        /// <summary>
        /// These fields keep the delegates reachable. Native code holds only raw function pointers,
        /// which the garbage collector does not track, so a delegate held nowhere else could be
        /// collected while native code still calls it.
        /// </summary>
        private RequestToSaveInteger requestToSaveInteger;
        private RequestToSaveBoolean requestToSaveBoolean;
        private RequestToSaveString requestToSaveString;
        private RequestToSaveBinary requestToSaveBinary;
        private RequestToLoadInteger requestToLoadInteger;
        private RequestToLoadBoolean requestToLoadBoolean;
        private RequestToLoadString requestToLoadString;
        private RequestToLoadBinary requestToLoadBinary;

        // Native APIs
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_Preferences_init();
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_Preferences_release();
        [DllImport("IEULiteSDKBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEU_Preferences_setCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToSaveInteger requestToSaveInteger,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToSaveBoolean requestToSaveBoolean,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToSaveString requestToSaveString,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToSaveBinary requestToSaveBinary,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToLoadInteger requestToLoadInteger,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToLoadBoolean requestToLoadBoolean,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToLoadString requestToLoadString,
            [MarshalAs(UnmanagedType.FunctionPtr)] RequestToLoadBinary requestToLoadBinary);

        /// <summary>
        /// Created eagerly when the class is first used, so the delegate fields live as long as the
        /// process.
        /// </summary>
        static IEU_Preferences instance = new IEU_Preferences();
        /// <summary>
        /// Null until setRegistrySubkey is called. Every saveData and loadData overload checks it
        /// before touching the registry.
        /// </summary>
        static private string _registrySubKey = null;

        private IEU_Preferences() {
        }
        internal static IEU_Preferences sharedPreferences() {
            return instance;
        }
        /// <summary>
        /// Only the name is stored. Each later save or load opens the key afresh, so a new subkey
        /// takes effect on the next call.
        /// </summary>
        internal static void setRegistrySubkey(string registrySubKey) {
            _registrySubKey = registrySubKey;
        }

        // C#用初期化および後始末
        internal bool startup() {
            // The native init runs before the callbacks are handed over. startup always returns
            // true.
            IEU_Preferences_init();

            // 自分自身のラムダ式で実装する。
            requestToSaveInteger = (key, value) => { saveData(key, value); };
            requestToSaveBoolean = (key, value) => { saveData(key, value); };
            requestToSaveString = (key, value) => { saveData(key, value); };
            unsafe {
                // Copies exactly size bytes from the native buffer into a managed array before
                // saving. A size of 0 stores an empty binary value.
                requestToSaveBinary = (key, value, size) => {
                    var byteArray = new byte[size];
                    for (var index = 0; index < size; index++) {
                        byteArray[index] = value[index];
                    }
                    saveData(key, byteArray);
                };
            }
            requestToLoadInteger = (key, defaultValue) => { return loadData(key, defaultValue); };
            requestToLoadBoolean = (key, defaultValue) => { return loadData(key, defaultValue); };
            requestToLoadString = (key, defaultValue) => { return loadData(key, defaultValue); };
            unsafe {
                // An empty array is the default, so a missing value gives length 0 and nothing is
                // copied. Bytes are written only when the stored blob fits in size. The stored
                // length is returned in every case: with 16 bytes stored and size 8, nothing is
                // written and 16 comes back, which lets the caller detect a buffer that is too
                // small.
                requestToLoadBinary = (key, value, size) => {
                    var byteArray = new byte[0];
                    byteArray = loadData(key, byteArray);
                    if (byteArray.Length <= size) {
                        for (var index = 0; index < byteArray.Length; index++) {
                            value[index] = byteArray[index];
                        }
                    }
                    return byteArray.Length;
                };
            }
            // The delegates are marshalled as function pointers, with the StdCall convention
            // declared on their types.
            IEU_Preferences_setCallback(
                requestToSaveInteger,
                requestToSaveBoolean,
                requestToSaveString,
                requestToSaveBinary,
                requestToLoadInteger,
                requestToLoadBoolean,
                requestToLoadString,
                requestToLoadBinary);
            return true;
        }
        internal bool cleanup() {
            // Only the native release is called. The delegate fields stay set, and startup can
            // build and register them again.
            IEU_Preferences_release();
            return true;
        }

        internal void saveData(string key, int value) {
            if (_registrySubKey != null) {
                // CreateSubKey opens the key for writing and creates it first if it is missing.
                RegistryKey registerKey = Registry.CurrentUser.CreateSubKey(_registrySubKey);
                registerKey.SetValue(key, value, RegistryValueKind.DWord);
                registerKey.Close();
            }
        }
        internal int loadData(string key, int defValue) {
            int valueToLoad = defValue;
            if (_registrySubKey != null) {
                // OpenSubKey opens the key read-only and returns null when it does not exist, in
                // which case defValue is kept.
                RegistryKey registerKey = Registry.CurrentUser.OpenSubKey(_registrySubKey);
                if (registerKey != null) {
                    // GetValue returns defValue when the name is absent. The cast expects a DWORD,
                    // so a value of another kind stored under this name throws
                    // InvalidCastException.
                    valueToLoad = (Int32)registerKey.GetValue(key, defValue);
                    registerKey.Close();
                }
            }
            return valueToLoad;
        }
        internal void saveData(string key, string value) {
            if (_registrySubKey != null) {
                RegistryKey registerKey = Registry.CurrentUser.CreateSubKey(_registrySubKey);
                registerKey.SetValue(key, value, RegistryValueKind.String);
                registerKey.Close();
            }
        }
        internal string loadData(string key, string defValue) {
            string valueToLoad = defValue;
            if (_registrySubKey != null) {
                RegistryKey registerKey = Registry.CurrentUser.OpenSubKey(_registrySubKey);
                if (registerKey != null) {
                    // The cast expects a string value. A DWORD or binary value stored under the
                    // same name throws instead of falling back to defValue.
                    valueToLoad = (string)registerKey.GetValue(key, defValue);
                    registerKey.Close();
                }
            }
            return valueToLoad;
        }
        internal void saveData(string key, bool value) {
            // The boolean is stored as a DWORD: true becomes 1 and false becomes 0.
            int valueToSave = value ? 1 : 0;
            this.saveData(key, valueToSave);
        }
        internal bool loadData(string key, bool defValue) {
            int defValueToLoad = defValue ? 1 : 0;
            int valueToLoaded = this.loadData(key, defValueToLoad);
            // Any nonzero DWORD counts as true, so a stored 2 loads as true.
            if (valueToLoaded == 0) {
                return false;
            }
            return true;
        }

        internal void saveData(string key, byte[] value) {
            if (_registrySubKey != null) {
                RegistryKey registerKey = Registry.CurrentUser.CreateSubKey(_registrySubKey);
                registerKey.SetValue(key, value, RegistryValueKind.Binary);
                registerKey.Close();
            }
        }
        internal byte[] loadData(string key, byte[] defValue) {
            byte[] valueToLoad = defValue;
            if (_registrySubKey != null) {
                RegistryKey registerKey = Registry.CurrentUser.OpenSubKey(_registrySubKey);
                if (registerKey != null) {
                    // Registry values of kind Binary come back as byte[]. When the name is absent,
                    // the given default array itself is returned.
                    valueToLoad = (byte[])registerKey.GetValue(key, defValue);
                    registerKey.Close();
                }
            }
            return valueToLoad;
        }


        // バイナリデータ生成
        internal byte[] objectToBinary(object targetObject) {
        // Serializes the whole object graph reachable from targetObject. A type in the graph that
        // is not marked serializable makes Serialize throw.
        var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, targetObject);
            var binaryArray = stream.ToArray();
            stream.Close();
            return binaryArray;
        }
        /// <summary>
        /// byteArray must hold a stream written by BinaryFormatter, such as the output of
        /// objectToBinary. The caller casts the returned object back to its type.
        /// </summary>
        internal object binaryToObject(byte[] byteArray) {
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream(byteArray);
            var targetObject = formatter.Deserialize(stream);
            stream.Close();
            return targetObject;
        }
    }
}
