/*
 * Checks that the search and PJC ports fall back to their defaults while this test's registry
 * subkey is empty, and that loadPort returns what savePort stored. The subkey is deleted first
 * because TestHost.Start("ports") points the SDK at that same path. defaultPort keeps its value
 * through the saves.
 */
using IEULite;
using Microsoft.Win32;
using Xunit;

namespace MultiPresenter.Tests
{
    public class PortSettingTests
    {
        // The search and PJC ports read their defaults until saved, then what was saved.
        [Fact]
        public void PortsAreSavedAndReadBack()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\MultiPresenterTests\ports", false);
            TestHost.Start("ports");
            var search = IEU_SearchDev.sharedSearchDevice();
            var pjc = IEU_PJC.sharedPJC();
            Assert.Equal(new[] { 5320, 7142 }, new[] { search.loadPort(), pjc.loadPort() });

            search.savePort(5321);
            pjc.savePort(7143);
            Assert.Equal(new[] { 5321, 7143 }, new[] { search.loadPort(), pjc.loadPort() });
            Assert.Equal(new[] { 5320, 7142 }, new[] { search.defaultPort, pjc.defaultPort });
        }
    }
}
