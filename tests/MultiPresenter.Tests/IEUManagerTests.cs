/*
 * Drives the shared MP_IEUManager from search through connection, presenting and device control,
 * and checks the events, UI states and device values that come back. Each test first calls
 * TestHost.Start with its device lines, then uses Find, which needs those lines to be in place.
 * Connect, Send and BasicInfo each block on TestHost.WaitFor, which pumps messages so callbacks
 * posted to the host form can run. Event handlers that the tests add with += are never removed, so
 * they stay attached to the one static manager.
 */
using System;
using System.Linq;
using IEULite;
using MultiPresenter.Manager;
using Xunit;

namespace MultiPresenter.Tests
{
    // Connecting, presenting and controlling devices through MP_IEUManager as MainWindow and
    // DeviceControlViewModel call it, down to the stand-in engine's ITS and PJC.
    public class IEUManagerTests
    {
        /// <summary>
        /// One manager object serves every test here. Each test that connects ends by disconnecting
        /// everything or by powering the device off.
        /// </summary>
        static readonly MP_IEUManager manager = MP_IEUManager.SharedManager();

        // Receives PJC results the way MP_IEUManager does.
        class Results : IEU_PJCDelegate
        {
            /// <summary>
            /// Stays null until a result arrives. BasicInfo polls it for that reason.
            /// </summary>
            public IEU_PJCResult Last;
            public bool didReceivePjcResult(IEU_PJCResult result) { Last = result; return true; }
        }

        // Finds the devices with the program's search (and by address those given).
        static IEU_Device[] Find(params string[] byAddress)
        {
            // The search object is shared across tests, so this setting is reset before every
            // search rather than left as another test set it.
            IEU_SearchDev.sharedSearchDevice().setUsingConnectionList(false);
            Assert.True(SearchTests.Search(() => MP_SearchManager.SharedManager().StartSelectSearch()));
            // Unicast by address runs after the select search, so a device that does not answer
            // the select search (a not_found line) can still be added.
            foreach (string ip in byAddress)
            {
                Assert.True(SearchTests.Search(() => MP_SearchManager.SharedManager().StartSearchByUnicastWithAddress(ip)));
            }
            // Sorting by address text fixes the indexes callers use. In the unreachable test the
            // device ending in 11 sorts first, so found[1] is the one that cannot be reached.
            return MP_SearchManager.SharedManager().FoundDevices.OrderBy(d => d.ipV4AddrStr).ToArray();
        }

        // Lets the callbacks posted so far arrive.
        static void Pump()
        {
            // Forty rounds of a 10 ms sleep give about 400 ms of pumping. This is used where a
            // test then checks that something did not happen, which WaitFor cannot wait for.
            for (int i = 0; i < 40; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        // Connects as MainWindow does and waits until each device has resumed.
        static void Connect(params IEU_Device[] devices)
        {
            int resumed = 0;
            EventHandler handler = (sender, e) => resumed++;
            // The handler is removed after the wait, so a later Connect does not count into this
            // call's counter.
            manager.DidDeviceResumed1st += handler;
            Assert.True(manager.ConnectToDevices(devices));
            // With two devices, both resume events must arrive and the manager must also have
            // stopped running before the connection counts as done.
            Assert.True(TestHost.WaitFor(() => resumed == devices.Length && !manager.IsRunning));
            manager.DidDeviceResumed1st -= handler;
        }

        // Sends a device control request and waits for its result.
        static void Send(Func<bool> request)
        {
            // The request must be accepted (true). Waiting for IsRunning to fall means the
            // device's answer has arrived before the test reads any device value.
            Assert.True(request());
            Assert.True(TestHost.WaitFor(() => !manager.IsRunning));
        }

        // The device's status bits: 1 on, 2 picture muted, 4 sound muted, 8 frozen.
        static int BasicInfo(IEU_Device device)
        {
            // A new receiver for each call keeps Last null until this request's own answer
            // arrives. For example, a device that is on with picture and sound muted returns 1|2|4
            // = 7.
            var results = new Results();
            Assert.True(device.send_GetBasicInfo(results));
            Assert.True(TestHost.WaitFor(() => results.Last != null));
            return results.Last.result;
        }

        [Fact]
        public void ConnectsFoundDevicesRecordsHistoryAndDisconnects()
        {
            TestHost.Start("connect",
                "127.0.2.1 02:00:00:00:02:01 projector 1920x1080 available 0xff wired - Room One",
                "127.0.2.2 02:00:00:00:02:02 monitor 1280x800 standby 0xff wired - Room Two");
            var found = Find();
            // Taken after the search, so the history check below proves that connecting wrote
            // lastConnectedDate.
            var since = DateTime.Now;
            bool started = false, poweredOn = false;
            int disconnected = 0;
            manager.DidStartConnectionToAllProjectors += (sender, e) => started = true;
            manager.DidPowerOnDevices += (sender, e) => poweredOn = true;
            manager.DidDisconnectFromAllProjectors += (sender, e) => disconnected++;

            Connect(found);
            Assert.True(started);
            Assert.True(poweredOn);
            Assert.Equal(2u, manager.CountOfConnectedDevices);
            // Two devices were connected at the start, so the connection is not single.
            Assert.False(manager.IsSingleConnectionAtStartTime);
            Assert.True(found.All(manager.IsConnectedToDevice));
            var history = MP_SearchManager.SharedManager().FoundDevicesWithHistory;
            Assert.True(found.All(d => history.Any(h => h.ipV4AddrStr == d.ipV4AddrStr && h.lastConnectedDate >= since)));

            // Disconnecting one of two devices must leave the other connected and must not raise
            // DidDisconnectFromAllProjectors. Pump gives such a callback time to show up.
            Assert.True(manager.Disconnect(found[0]));
            Pump();
            Assert.Equal(new[] { found[1] }, manager.ConnectedDevices);
            Assert.Equal(0, disconnected);

            Assert.True(manager.DisconnectAllDevices());
            // Checked straight after the call with no pumping, so the event is raised during
            // DisconnectAllDevices and only once.
            Assert.Equal(1, disconnected);
            Assert.False(manager.IsConnected || manager.IsConnecting);
        }

        [Fact]
        public void UnreachableDeviceReportsItsPrepareStatus()
        {
            TestHost.Start("unreachable",
                "127.0.2.11 02:00:00:00:02:11 projector 1920x1080 available 0xff wired - Near",
                "127.0.2.12 02:00:00:00:02:12 projector 1920x1080 not_found 0xff wired - Far");
            var found = Find("127.0.2.12");
            MP_IEUManager.ConnectionFailedEventArgs failure = null;
            manager.DidConnectionFailed += (sender, e) => failure = e;

            // Connecting only the device that cannot be reached reports
            // ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT through DidConnectionFailed and leaves nothing
            // connected.
            Assert.True(manager.ConnectToDevices(new[] { found[1] }));
            Assert.True(TestHost.WaitFor(() => failure != null));
            Assert.Equal((int)IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT, failure.ErrorCode);
            Assert.False(manager.IsConnected);

            // Reset so the wait sees only the report from this second attempt. Here the reachable
            // device connects while the other fails, giving ALT_SOME_FAILED.
            failure = null;
            Assert.True(manager.ConnectToDevices(found));
            Assert.True(TestHost.WaitFor(() => failure != null && manager.IsConnected));
            Assert.Equal((int)IEU_ITS.ITS_PrepareStatus.ITS_PREPARE_STATUS_ALT_SOME_FAILED, failure.ErrorCode);
            Assert.Equal(new[] { found[0] }, manager.ConnectedDevices);
            manager.DisconnectAllDevices();
        }

        [Fact]
        public void CancelDuringPrepareConnectsNothing()
        {
            TestHost.Start("cancel", "127.0.2.21 02:00:00:00:02:21 projector 1920x1080 available 0xff wired - Room");
            var found = Find();
            bool ended = false, started = false, failed = false;
            manager.DidEndPrepareAllDevices += (sender, e) => ended = true;
            manager.DidStartConnectionToAllProjectors += (sender, e) => started = true;
            manager.DidConnectionFailed += (sender, e) => failed = true;

            Assert.True(manager.ConnectToDevices(found));
            // Called before any message is pumped, so the prepare step is stopped before it can
            // finish. DidEndPrepareAllDevices still fires, and Pump then shows that no connection
            // start or failure follows.
            Assert.True(manager.StopPrepareDevices());
            Assert.True(TestHost.WaitFor(() => ended));
            Pump();
            Assert.False(started || failed || manager.IsConnecting);
        }

        [Fact]
        public void PresenterControlsNameAndConnectionInfo()
        {
            // This device line carries PIN 1234 where the others have a dash.
            TestHost.Start("presenter", "127.0.2.31 02:00:00:00:02:31 projector 1920x1080 available 0xff wired 1234 Room");
            var device = Find()[0];
            Assert.True(device.isEqualToPIN("1234"));
            IEU_ITS.sharedITS().setEnabledInterruptPresentation(true);
            IEU_ITS.sharedITS().setEnabledMultiConnection(true);
            Connect(device);
            // Both settings live on the shared ITS object. Multi connection is switched off again
            // once this device is connected.
            IEU_ITS.sharedITS().setEnabledMultiConnection(false);

            // Just after connecting, this client is not presenting: full screen is OFF, interrupt
            // is DISABLE, and becoming presenter is ON.
            Assert.Equal(MP_IEUManager.MP_UI_STATE.OFF, manager.FullScreenState);
            Assert.Equal(MP_IEUManager.MP_UI_STATE.DISABLE, manager.InterruptState);
            Assert.Equal(MP_IEUManager.MP_UI_STATE.ON, manager.BecomePresenterState);
            // The states are read with no waiting, so becoming presenter changes them within the
            // call.
            Assert.True(manager.SendChangePresenter());
            Assert.Equal(MP_IEUManager.MP_UI_STATE.ON, manager.FullScreenState);
            Assert.Equal(MP_IEUManager.MP_UI_STATE.ON, manager.InterruptState);
            Assert.True(manager.SendChangeInterruptPresentation());
            Assert.Equal(MP_IEUManager.MP_UI_STATE.OFF, manager.InterruptState);
            // Muting puts the device itself into ITS_STATE_SUSPENDED, and SendResume turns
            // MuteState back OFF.
            Assert.True(manager.SendChangeMute());
            Assert.Equal(MP_IEUManager.MP_UI_STATE.ON, manager.MuteState);
            Assert.Equal(IEU_Device.ITS_State.ITS_STATE_SUSPENDED, device.itsState);
            Assert.True(manager.SendResume());
            Assert.Equal(MP_IEUManager.MP_UI_STATE.OFF, manager.MuteState);
            // A second SendChangePresenter steps back from presenting, so full screen returns to
            // OFF.
            Assert.True(manager.SendChangePresenter());
            Assert.Equal(MP_IEUManager.MP_UI_STATE.OFF, manager.FullScreenState);

            // Because of &&, send_ShowConnectionInfo runs only if showing was available.
            // Afterwards hiding is available and showing is not.
            Assert.True(device.isAvailableToShowConnectionInfo && device.send_ShowConnectionInfo());
            Assert.True(device.isAvailableToHideConnectionInfo && !device.isAvailableToShowConnectionInfo);
            var info = device.connectionInfo;
            Assert.Equal(new[] { "Room", "127.0.2.31", "1234" }, new[] { info.name, info.ipV4AddrStr, info.pinCode });

            manager.UserName = "Presenter";
            // A 33-character name is refused and the earlier name is kept.
            manager.UserName = new string('x', 33);
            Assert.Equal("Presenter", manager.UserName);
            manager.DisconnectAllDevices();
        }

        [Fact]
        public void DeviceControlIsReadBackFromTheDevice()
        {
            TestHost.Start("control", "127.0.2.41 02:00:00:00:02:41 projector 1920x1080 available 0xff wired - Room");
            var device = Find()[0];
            Connect(device);
            Assert.True(manager.IsAvailable(device));

            Send(() => manager.SelectSourceType(device.sourceTypeAtIndex(1), device));
            Assert.Equal(device.sources[1], device.selectedSourceName);

            // Neither the request above the maximum nor the step up after it passes the maximum.
            // For example, with a maximum of 20, asking for 25 and then stepping up both end at
            // 20.
            Send(() => manager.ChangeVolume(device.maximumVolume + 5, device));
            Send(() => manager.IncVolume(device));
            Assert.Equal(device.maximumVolume, device.volume);
            // One step down from the maximum gives maximum - 1.
            Send(() => manager.DecVolume(device));
            Assert.Equal(device.maximumVolume - 1, device.volume);
            // A request below the minimum ends at the minimum.
            Send(() => manager.ChangeVolume(device.minimumVolume - 5, device));
            Assert.Equal(device.minimumVolume, device.volume);

            Send(() => manager.MutePicture(device));
            Send(() => manager.MuteSound(device));
            // On, picture muted and sound muted give 1|2|4 = 7.
            Assert.Equal(1 | 2 | 4, BasicInfo(device));
            Send(() => manager.ResumePicture(device));
            Send(() => manager.FreezePicture(device));
            Send(() => manager.ResumeSound(device));
            // The mutes are cleared but the freeze stays, giving 1|8 = 9.
            Assert.Equal(1 | 8, BasicInfo(device));

            MP_IEUManager.LostAllDevicesEventArgs lost = null;
            manager.DidLostAllDevices += (sender, e) => lost = e;
            // Powering off the only connected device raises DidLostAllDevices with ReasonPowerOff
            // and leaves nothing connected.
            Send(() => manager.PowerOff(device));
            Assert.True(TestHost.WaitFor(() => lost != null));
            Assert.True(lost.ReasonPowerOff);
            Assert.False(manager.IsConnected);
            // A new search then reports that device as Standby.
            Assert.Equal("Standby", Find()[0].searchStateStr);

            var pjc = IEU_PJC.sharedPJC();
            // Because of &&, removeAllDevices runs only if adding succeeded, and the PJC list must
            // be empty afterwards.
            Assert.True(pjc.addDevice_IPv4(device) && pjc.removeAllDevices());
            Assert.Empty(pjc.devices);
        }
    }
}
