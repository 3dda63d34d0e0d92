/*
 * Runs searches through MP_SearchManager and checks what they find. Search subscribes to
 * DidFinishAllSearchDevices, starts the search, waits up to ten seconds with TestHost.WaitFor,
 * then unsubscribes, and IEUManagerTests.Find reuses it. The tests cover the select search,
 * unicast by address, PIN lookup, address validation, and searching favourites and history again.
 */
using System;
using System.Linq;
using MultiPresenter.Manager;
using Xunit;

namespace MultiPresenter.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Returns false if the finish event does not arrive within the wait. The handler is
        /// removed either way, so a later search cannot set this call's flag.
        /// </summary>
        internal static bool Search(Action start)
        {
            bool finished = false;
            EventHandler handler = (sender, e) => finished = true;
            MP_SearchManager.SharedManager().DidFinishAllSearchDevices += handler;
            start();
            bool done = TestHost.WaitFor(() => finished);
            MP_SearchManager.SharedManager().DidFinishAllSearchDevices -= handler;
            return done;
        }

        [Fact]
        public void SelectSearchListsTheDevicesThatAnswer()
        {
            TestHost.Start("search",
                "127.0.1.20 02:00:00:00:01:20 projector 1920x1080 available 0xfd wired - Room A",
                "127.0.1.21 02:00:00:00:01:21 projector 1280x800 not_found 0xff wired 1234 Room B");

            // The licence check refuses here, yet the search below still finishes, because
            // TestHost started the search object itself.
            Assert.False(TestHost.LicenceAccepted);
            Assert.True(Search(() => MP_SearchManager.SharedManager().StartSelectSearch()));

            var found = MP_SearchManager.SharedManager().FoundDevices;
            // Only the device whose line says available is listed. The not_found one is missing.
            Assert.Equal(new[] { "127.0.1.20" }, found.Select(d => d.ipV4AddrStr));
            Assert.Equal("Room A", found[0].name);
            Assert.Equal("1920x1080", found[0].strResolution);
            Assert.Equal("Available", found[0].searchStateStr);
            Assert.False(MP_SearchManager.SharedManager().IsSearching);
            Assert.True(found[0].isAvailable());
        }

        [Fact]
        public void SearchByAddressFindsOnlyThatDevice()
        {
            TestHost.Start("unicast",
                "127.0.1.30 02:00:00:00:01:30 projector 1920x1080 in_use 0xff wired 4321 Hall",
                "127.0.1.31 02:00:00:00:01:31 monitor 1920x1080 available 0x7c wired - Lobby");

            Assert.True(Search(() => MP_SearchManager.SharedManager().StartSearchByUnicastWithAddress("127.0.1.30")));

            // Filtered by address prefix so only this test's two devices are considered.
            var found = MP_SearchManager.SharedManager().FoundDevices.Where(d => d.ipV4AddrStr.StartsWith("127.0.1.3")).ToArray();
            Assert.Equal(new[] { "Hall" }, found.Select(d => d.name));
            Assert.True(found[0].isAvailablePIN);
            // The PIN lookup matches the exact code only. One digit off finds nothing.
            Assert.Single(MP_SearchManager.SharedManager().FoundDevicesWithPIN("4321"));
            Assert.Empty(MP_SearchManager.SharedManager().FoundDevicesWithPIN("4322"));

            // An address with no device behind it still lets the search finish, and adds nothing.
            Assert.True(Search(() => MP_SearchManager.SharedManager().StartSearchByUnicastWithAddress("127.0.1.39")));
            Assert.DoesNotContain(MP_SearchManager.SharedManager().FoundDevices, d => d.ipV4AddrStr == "127.0.1.39");
        }

        [Fact]
        public void IpAddressMustBeFourPartsAndNotReserved()
        {
            var manager = MP_SearchManager.SharedManager();
            // An address must have four numeric parts of at most 255. The all-zero, all-255 and
            // loopback addresses are refused as well.
            Assert.True(manager.IsValidIpAddress("192.0.2.40"));
            foreach (var address in new[] { "192.0.2", "192.0.2.256", "192.0.2.x", "0.0.0.0", "255.255.255.255", "127.0.0.1" })
            {
                Assert.False(manager.IsValidIpAddress(address), address);
            }
        }

        [Fact]
        public void FavouriteAndHistoryDevicesAreSearchedAgain()
        {
            TestHost.Start("favourites",
                "127.0.1.40 02:00:00:00:01:40 projector 1920x1080 available 0xfd wired - Favourite",
                "127.0.1.41 02:00:00:00:01:41 projector 1920x1080 available 0xfd wired - Recent");
            var manager = MP_SearchManager.SharedManager();
            Assert.True(Search(() => manager.StartSelectSearch()));
            var favourite = manager.FoundDevices.Single(d => d.name == "Favourite");
            var recent = manager.FoundDevices.Single(d => d.name == "Recent");

            // The device marked as a favourite and the one put into history are each found again
            // by their own search.
            Assert.True(manager.AddFavoriteDevice(favourite));
            Assert.True(manager.AddDevicesToHistory(new[] { recent }));
            Assert.True(Search(() => manager.StartFavoriteSearch()));
            Assert.Contains(manager.FoundDevicesWithFavorite, d => d.name == "Favourite");
            Assert.True(Search(() => manager.StartHistorySearch()));
            Assert.Contains(manager.FoundDevicesWithHistory, d => d.name == "Recent");
        }
    }
}
