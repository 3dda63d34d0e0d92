/*
 * Tests the shared connection list through the SDK under the test host. The first test builds a
 * nested list, commits it, cancels a later edit, and exports and re-imports it, comparing the
 * bytes. The second runs a search that uses only the connection list as its source. Because the
 * list is a shared instance, each test starts with EmptyList.
 */
using System.Linq;
using IEULite;
using MultiPresenter.Manager;
using Xunit;

namespace MultiPresenter.Tests
{
    public class ConnectionListTests
    {
        /// <summary>
        /// Removes the root's own groups and items and returns the same shared instance. It does
        /// not call applyToEdit.
        /// </summary>
        static IEU_ConnectionList EmptyList()
        {
            var list = IEU_ConnectionList.sharedConnectionList();
            foreach (var group in list.rootGroup.connectionGroups)
            {
                group.removeGroup();
            }
            foreach (var item in list.rootGroup.connectionItems)
            {
                item.removeConnection();
            }
            return list;
        }

        // Built through the SDK (five layers and no sixth, UTF-8 names), kept in the registry (cancel reloads it),
        // exported and imported byte for byte; bytes that are no list are refused.
        [Fact]
        public void ConnectionListRoundTripsAndRefusesInvalidData()
        {
            TestHost.Start("connectionList");
            var list = EmptyList();
            var group = list.rootGroup;
            // Each pass adds one group and steps into it, so after five passes group is the fifth
            // nested layer, where a sixth addGroup returns false.
            for (int layer = 1; layer <= 5; layer++)
            {
                Assert.True(group.addGroup("会議室 " + layer));
                group = group.connectionGroups.Single();
            }
            Assert.False(group.addGroup("会議室 6"));
            Assert.True(group.addConnection("Hall", "127.0.2.1", "5th floor"));
            Assert.True(list.rootGroup.addConnection("Lobby", "127.0.2.2", ""));
            // Commits the list, and the export taken right after becomes the reference bytes.
            Assert.True(list.applyToEdit());
            byte[] saved = list.exportData();

            // An uncommitted "Draft" group is cancelled, so the export has to match the reference
            // again.
            Assert.True(list.rootGroup.addGroup("Draft"));
            Assert.True(list.cancelToEdit());
            Assert.Equal(saved, list.exportData());
            // Importing the reference bytes and exporting again has to give the same bytes.
            Assert.True(list.importData(saved));
            Assert.Equal(saved, list.exportData());
            // Five groups are counted, and the one holding "Hall", the fifth nested layer, is at
            // index 5 of allConnectionGroups.
            Assert.Equal(5, list.countOfGroups);
            Assert.Equal("127.0.2.1", list.allConnectionGroups[5].connectionItems.Single().ipv4AddrStr);

            // Both three arbitrary bytes and the reference bytes missing their last byte have to
            // be rejected.
            Assert.False(list.importData(new byte[] { 1, 2, 3 }));
            Assert.False(list.importData(saved.Take(saved.Length - 1).ToArray()));
        }

        // The select search with the connection list on finds the devices of its enabled groups only.
        [Fact]
        public void SelectSearchFindsTheDevicesOfEnabledGroups()
        {
            // Three devices are served, at .10, .11 and .12. Only .10 will be in an enabled group.
            TestHost.Start("connectionListSearch",
                "127.0.2.10 02:00:00:00:02:10 projector 1920x1080 available 0xfd wired - Room On",
                "127.0.2.11 02:00:00:00:02:11 projector 1920x1080 available 0xfd wired - Room Off",
                "127.0.2.12 02:00:00:00:02:12 projector 1920x1080 available 0xfd wired - Room Unlisted");
            // With broadcast off and the connection list on, the search reaches only the listed
            // addresses.
            IEU_SearchDev.sharedSearchDevice().setUsingBroadcast(false);
            IEU_SearchDev.sharedSearchDevice().setUsingConnectionList(true);
            var list = EmptyList();
            list.rootGroup.addGroup("On");
            list.rootGroup.addGroup("Off");
            var off = list.rootGroup.connectionGroups.Single(g => g.name == "Off");
            // B sits in Inner under Off, so disabling Off is expected to hide it too, while .12 is
            // in no group at all.
            off.addGroup("Inner");
            list.rootGroup.connectionGroups.Single(g => g.name == "On").addConnection("A", "127.0.2.10", "");
            off.connectionGroups.Single().addConnection("B", "127.0.2.11", "");
            Assert.True(off.setEnabledSearch(false, true));

            Assert.True(SearchTests.Search(() => MP_SearchManager.SharedManager().StartSelectSearch()));

            Assert.Equal(new[] { "127.0.2.10" }, MP_SearchManager.SharedManager().FoundDevices.Select(d => d.ipV4AddrStr));
        }
    }
}
