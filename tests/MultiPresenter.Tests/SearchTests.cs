using System;
using System.Linq;
using MultiPresenter.Manager;
using Xunit;

namespace MultiPresenter.Tests
{
    public class SearchTests
    {
        static bool Search(Action start)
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

            Assert.True(Search(() => MP_SearchManager.SharedManager().StartSelectSearch()));

            var found = MP_SearchManager.SharedManager().FoundDevices;
            Assert.Equal(new[] { "127.0.1.20" }, found.Select(d => d.ipV4AddrStr));
            Assert.Equal("Available", found[0].searchStateStr);
            Assert.True(found[0].isAvailable());
        }

        [Fact]
        public void SearchByAddressFindsOnlyThatDevice()
        {
            TestHost.Start("unicast",
                "127.0.1.30 02:00:00:00:01:30 projector 1920x1080 in_use 0xff wired 4321 Hall",
                "127.0.1.31 02:00:00:00:01:31 monitor 1920x1080 available 0x7c wired - Lobby");

            Assert.True(Search(() => MP_SearchManager.SharedManager().StartSearchByUnicastWithAddress("127.0.1.30")));

            var found = MP_SearchManager.SharedManager().FoundDevices.Where(d => d.ipV4AddrStr.StartsWith("127.0.1.3")).ToArray();
            Assert.Equal(new[] { "Hall" }, found.Select(d => d.name));
            Assert.True(found[0].isAvailablePIN);
            Assert.Single(MP_SearchManager.SharedManager().FoundDevicesWithPIN("4321"));
        }
    }
}
