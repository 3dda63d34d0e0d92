/*
 * Covers preference storage, the update check through a local HTTP proxy, the web-sharing URL, and
 * how device list items reach the search manager's selection and favourites.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using MultiPresenter.Manager;
using MultiPresenter.Util;
using MultiPresenter.ViewModel.DisplayDeviceView.ConnectionSelect;
using Xunit;

namespace MultiPresenter.Tests
{
    public class FoundationTests
    {
        // What is saved comes back from the store, not from memory; each UI guide keeps its own flag.
        [Fact]
        public void PreferencesSavedAreReadBack()
        {
            var pref = PreferenceManager.SharedPreference();
            pref.UserAcceptedToEula = true;
            pref.WindowPosition = new Point(120, 340);
            pref.WindowAlwaysOnTop = true;
            pref.SideMenuSnapToLeft = true;
            pref.SideMenuVerticalPosition = 0.25;
            // Sets every guide flag, with only PIN_CODE set to true.
            foreach (App.GuideType guide in Enum.GetValues(typeof(App.GuideType)))
            {
                pref.SetShowedUIGuide(guide, guide == App.GuideType.PIN_CODE);
            }
            pref.Save();
            // These changes happen after Save, so reloading the settings has to bring back the
            // saved values instead.
            pref.UserAcceptedToEula = false;
            pref.WindowAlwaysOnTop = false;
            pref.WindowPosition = new Point(1, 2);
            pref.SetShowedUIGuide(App.GuideType.PIN_CODE, false);

            Properties.Settings.Default.Reload();

            Assert.True(pref.UserAcceptedToEula);
            Assert.Equal(new Point(120, 340), pref.WindowPosition);
            Assert.True(pref.WindowAlwaysOnTop);
            Assert.True(pref.SideMenuSnapToLeft);
            Assert.Equal(0.25, pref.SideMenuVerticalPosition);
            // Assert.Single requires exactly one guide to read as shown, and that guide has to be
            // PIN_CODE.
            Assert.Equal(App.GuideType.PIN_CODE,
                Assert.Single(Enum.GetValues(typeof(App.GuideType)).Cast<App.GuideType>().Where(pref.IsShowedUIGuide)));
        }

        // The version of the served file; null when the server can't be reached.
        // The stand-in file is served on 127.0.0.1 as the proxy, so the code's own address is never contacted.
        // (Mono's HttpListener matches the proxied request's host against its prefix, so a plain socket serves it.)
        [Fact]
        public void UpdateCheckReadsServedVersionElseNull()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(FoundationTests).Assembly.Location), "multipresenter_version_windows.xml");
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string requestLine = null;
            // Serves a single request: it reads the request line, skips headers up to the blank
            // line, then sends a 200 response with Content-Length and Connection: close.
            var serving = Task.Run(() =>
            {
                using (var client = server.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    requestLine = reader.ReadLine();
                    while (reader.ReadLine() != "")
                    {
                    }
                    byte[] body = File.ReadAllBytes(file);
                    byte[] head = System.Text.Encoding.ASCII.GetBytes(
                        "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            });
            var proxy = WebRequest.DefaultWebProxy;
            // With this default proxy, the update request goes to the local listener whatever host
            // it names. A request through a proxy carries the full URL, which is why the request
            // line is checked with EndsWith.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                // The expected version comes from the appVersion attribute on the XML root.
                Assert.Equal(new Version(XDocument.Load(file).Root.Attribute("appVersion").Value), UpdateCheckManager.GetLatestVersion());
                Assert.EndsWith("/multipresenter_version_windows.xml HTTP/1.1", requestLine);
                // Once the single response has been sent, the listener is stopped, so the second
                // call cannot connect and has to return null.
                serving.Wait();
                server.Stop();
                Assert.Null(UpdateCheckManager.GetLatestVersion());
            }
            finally
            {
                // Restores the proxy and stops the listener even if an assertion failed earlier.
                WebRequest.DefaultWebProxy = proxy;
                server.Stop();
            }
        }

        // The device's web page uses the HTTP port of the preferences.
        [Fact]
        public void WebSharingUrlOfAddress()
        {
            PreferenceManager.SharedPreference().HttpPort = 8080;
            Assert.Equal("http://127.0.1.10:8080/", IEUDeviceUtil.GetWebSharingUrl("127.0.1.10"));
        }

        // Ticking a device in the list selects it for connection; starring it makes it a favourite.
        [Fact]
        public void ListItemsReachSelectionAndFavourites()
        {
            TestHost.Start("listitems", "127.0.1.50 02:00:00:00:01:50 projector 1920x1080 available 0xfd wired - Room 50");
            var search = MP_SearchManager.SharedManager();
            Assert.True(SearchTests.Search(() => search.StartSearchByUnicastWithAddress("127.0.1.50")));
            var device = search.FoundDevices.Single(d => d.ipV4AddrStr == "127.0.1.50");

            var item = new SelectDeviceListItem { DeviceInfo = device };
            // Setting IsSelected to true and then false has to add the device to the manager's
            // selection and then remove it.
            item.IsSelected = true;
            Assert.True(search.IsSelectedDevice(device));
            item.IsSelected = false;
            Assert.False(search.IsSelectedDevice(device));

            var favorite = new FavoriteListItem { DeviceInfo = device };
            // IsFavorite works the same way for the manager's favourites.
            favorite.IsFavorite = true;
            Assert.True(search.IsFavoriteDevice(device));
            favorite.IsFavorite = false;
            Assert.False(search.IsFavoriteDevice(device));
        }
    }
}
