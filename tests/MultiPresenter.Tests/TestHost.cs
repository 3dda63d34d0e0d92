using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using IEULite;

namespace MultiPresenter.Tests
{
    // Hosts the SDK on a WinForms Form as the program hosts it on its window. The licence
    // check refuses, so the parts a test uses are started here, behind it.
    static class TestHost
    {
        static Form form;

        public static bool LicenceAccepted { get; private set; }

        // Writes the test's own stand-in device file and registry subkey, then starts the SDK once.
        public static void Start(string test, params string[] devices)
        {
            // One device file per test, so tests never read each other's devices.
            string file = Path.Combine(Path.GetTempPath(), "ieulite-" + test + ".txt");
            File.WriteAllLines(file, devices);
            Environment.SetEnvironmentVariable("IEULITE_STANDIN_DEVICES", file);
            IEULiteSDK.setRegistrySubkey(@"Software\MultiPresenterTests\" + test);
            // The SDK starts once per process; later calls only switch the device file and
            // registry subkey.
            if (form != null)
            {
                return;
            }
            form = new Form();
            IntPtr handle = form.Handle; // BeginInvoke needs it; CreateControl makes none for a hidden form
            // The result is kept for tests, and the parts below are started whether or not it is
            // accepted.
            LicenceAccepted = IEULiteSDK.sharedSDK().startup(form);
            IEU_SearchDev.sharedSearchDevice().startup();
            IEU_PJC.sharedPJC().startup();
            IEU_ITS.sharedITS().startup();
            IEU_EasyConnection.sharedEasyConnection().startup();
            IEU_ConnectionList.sharedConnectionList();
        }

        // Pumps the host's messages until the condition holds or ten seconds pass.
        public static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Gives up after 10000 ms.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // Checks once more, so a condition met as time ran out still counts.
            return condition();
        }
    }
}
