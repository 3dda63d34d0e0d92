/*
 * Fetches a small XML document from the update server and reads the appVersion attribute of its
 * root element as a System.Version. Every failure is reduced to a null return, so callers cannot
 * tell a network error from a malformed reply.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MultiPresenter.Util.Extension;

namespace MultiPresenter.Manager
{
    class UpdateCheckManager
    {
        public static Version GetLatestVersion()
        {
            try
            {
                // The Timeout property is set to 10000 on the helper client. The download is
                // synchronous and blocks the calling thread until it completes or fails.
                var xmlString = new WebClientWithTimeout { Timeout = 10000 }
                    .DownloadString(@"http://updates.example/dl_service/data/multipresenter/multipresenter_version_windows.xml");
                var serializer = new XmlSerializer(typeof(VersionXml));
                using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
                {
                    var versionXml = serializer.Deserialize(mem) as VersionXml;
                    // A missing root or attribute causes an exception here, which is caught below.
                    // Example: "2.1.0" gives Version 2.1.0, while "2" throws because Version needs
                    // at least major and minor, so null is returned.
                    return new Version(versionXml.appVersion);
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }

    }

    /// <summary>
    /// Maps a root element named multipresenter, with no namespace, that carries an appVersion
    /// attribute.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "multipresenter", Namespace = "", IsNullable = false)]
    public class VersionXml
    {
        private string appVersionField;

        [XmlAttribute]
        public string appVersion
        {
            get
            {
                return this.appVersionField;
            }
            set
            {
                this.appVersionField = value;
            }
        }
    }
}
