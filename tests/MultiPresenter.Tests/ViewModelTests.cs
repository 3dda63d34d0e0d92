/*
 * Builds the dialogs' view models after TestHost.Start and checks what they change through the
 * shared SDK objects and the settings. Each test gives Start its own name, so each works in its
 * own registry subkey. The cases are the PIN keypad, the picture, sound and search settings, and
 * the connection list's export and import.
 */
using System;
using System.IO;
using System.Linq;
using IEULite;
using MultiPresenter.Manager;
using MultiPresenter.Properties;
using MultiPresenter.ViewModel.Dialog.ConnectionList;
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;
using MultiPresenter.ViewModel.SettingView;
using Xunit;

namespace MultiPresenter.Tests
{
    // The popups' view models that load under Mono, down to the SDK and the stand-in engine.
    public class ViewModelTests
    {
        // The PIN tab's keypad shows each digit, clears and deletes; the fourth digit starts the
        // check (InputPINCodeDidEnd), which goes on to a dialog (WPF: its types fail to load under Mono).
        [Fact]
        public void PinKeypadEntersClearsDeletesAndChecksTheFourthDigit()
        {
            TestHost.Start("pinKeypad");
            var vm = new PINCodeViewModel();
            // Runs the keypad command with the key text as its parameter.
            Action<string> press = key => vm.KeyPadPressedCommand.Execute(key);
            press("1");
            press("2");
            press("3");
            Assert.Equal(new[] { "1", "2", "3", null }, new[] { vm.PINDigit1, vm.PINDigit2, vm.PINDigit3, vm.PINDigit4 });
            // The arrow key removes the last digit only.
            press("←");
            Assert.Equal("12", vm.PINCode);
            Assert.Null(vm.PINDigit3);
            // C clears every digit, leaving PINCode as an empty string rather than null.
            press("C");
            Assert.Equal("", vm.PINCode);
            Assert.Null(vm.PINDigit1);

            press("5");
            press("6");
            press("7");
            // The fourth digit throws a TypeLoadException. A stack trace holding
            // InputPINCodeDidEnd proves the check started, and the asserts below show the digit
            // and code were stored before it.
            Assert.Contains("InputPINCodeDidEnd", Assert.Throws<TypeLoadException>(() => press("8")).StackTrace);
            Assert.Equal("5678", vm.PINCode);
            Assert.Equal("8", vm.PINDigit4);
        }

        // Picture, sound and search settings reach the SDK and are read back from it.
        [Fact]
        public void SettingsReachTheSdkAndAreReadBack()
        {
            TestHost.Start("settings");
            var picture = new PictureSettingViewModel();
            picture.ImageQuality = picture.DefaultImageQuality - 10;
            picture.MaxFrameRate = picture.DefaultMaxCaptureRate - 1;
            // A new view model reads the values back, so they were stored in the shared ITS object
            // and not in the first view model.
            Assert.Equal(IEU_ITS.sharedITS().defaultImageQuality - 10, new PictureSettingViewModel().ImageQuality);
            Assert.Equal(IEU_ITS.sharedITS().maxCaptureRateDefault - 1, new PictureSettingViewModel().MaxFrameRate);
            picture.WindowAlwaysOnTop = !picture.WindowAlwaysOnTop;
            bool onTop = picture.WindowAlwaysOnTop;
            // Reload drops values that are only in memory, so the equality proves
            // WindowAlwaysOnTop was saved when it was set.
            Properties.Settings.Default.Reload();
            Assert.Equal(onTop, new PictureSettingViewModel().WindowAlwaysOnTop);

            var sound = new SoundSettingViewModel();
            sound.LatencyValue = sound.MinAudioLatency;
            sound.TransmitSound = !sound.TransmitSound;
            Assert.Equal(IEU_ITS.sharedITS().minAudioLatency, new SoundSettingViewModel().LatencyValue);
            Assert.Equal(sound.TransmitSound, IEU_ITS.sharedITS().enabledAudio);

            var search = new SearchSettingViewModel();
            // Both false and true are tried so each setting is proved in both directions. The
            // connection list is always set opposite to broadcast.
            foreach (bool on in new[] { false, true })
            {
                search.UseBroadcast = on;
                search.UseConnectionList = !on;
                search.UseEasyConnection = on;
                Assert.Equal(on, MP_SearchManager.SharedManager().IsUsingBroadcast);
                Assert.Equal(!on, MP_SearchManager.SharedManager().IsUsingConnectionList);
                Assert.Equal(on, IEU_EasyConnection.sharedEasyConnection().isUsingEasyCon);
            }
        }

        // The connection list dialog edits the list, exports it to an .ncp file and imports it
        // back; a file that can't be read or holds no list reports the failure and leaves the list as it was.
        [Fact]
        public void ConnectionListDialogExportsAndImportsNcpFile()
        {
            TestHost.Start("connectionListDialog");
            string file = Path.Combine(Path.GetTempPath(), "popups-test.ncp");
            var vm = new ConnectionListDialogViewModel();
            // Existing groups are deleted first, so the list holds only what this test adds.
            foreach (var group in vm.RootGroups[0].connectionGroups)
            {
                vm.SelectedGroup = group;
                vm.DeleteCommand.Execute(null);
            }
            vm.EditTabSelectedCommand.Execute(null);
            vm.NewName = "Floor 2";
            vm.AddGroupCommand.Execute(null);
            vm.SelectedGroup = vm.RootGroups[0].connectionGroups.Single();
            vm.NewName = "Hall";
            vm.NewIPAddress = "127.0.3.1";
            vm.NewComment = "east";
            vm.AddConnectionCommand.Execute(null);
            // An address with a part of 256 is refused with IDS_INCORRECT_IP_ADDRESS_MSG.
            vm.NewIPAddress = "127.0.3.256";
            vm.AddConnectionCommand.Execute(null);
            Assert.Equal(Resources.IDS_INCORRECT_IP_ADDRESS_MSG, vm.ErrorMessage);
            vm.ToggleSearchCommand.Execute(vm.SelectedGroup);
            Assert.False(vm.SelectedGroup.enabledSearch);
            // The list is saved before export, and a null ErrorMessage after export means the
            // export succeeded.
            vm.SaveCommand.Execute(null);
            vm.ExportConnectionList(file);
            Assert.Null(vm.ErrorMessage);

            // Deleting and saving empties the list, so anything after the import must come from
            // the file.
            vm.SelectedGroup = vm.RootGroups[0].connectionGroups.Single();
            vm.DeleteCommand.Execute(null);
            vm.SaveCommand.Execute(null);
            Assert.Empty(vm.RootGroups[0].connectionGroups);

            // The import brings back the group and its one connection with name, address and
            // comment, and ends with the list no longer editing.
            vm.ImportConnectionList(file);
            Assert.Null(vm.ErrorMessage);
            vm.SelectedGroup = IEU_ConnectionList.sharedConnectionList().rootGroup.connectionGroups.Single();
            Assert.Equal("Floor 2", vm.SelectedGroup.name);
            Assert.Equal(new[] { "Hall 127.0.3.1 east" }, vm.Connections.Select(c => c.name + " " + c.ipv4AddrStr + " " + c.comment));
            Assert.False(IEU_ConnectionList.sharedConnectionList().isEditing);

            // Three bytes that hold no list give the failure message and leave the imported list
            // unchanged.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            vm.ImportConnectionList(file);
            Assert.Equal(Resources.IDS_FAILED_IMPORT_CONNECTION_LIST_ERR_MSG, vm.ErrorMessage);
            Assert.Equal("Floor 2", IEU_ConnectionList.sharedConnectionList().rootGroup.connectionGroups.Single().name);
            // A file that does not exist gives the same failure message.
            vm.ImportConnectionList(file + ".missing");
            Assert.Equal(Resources.IDS_FAILED_IMPORT_CONNECTION_LIST_ERR_MSG, vm.ErrorMessage);
        }
    }
}
