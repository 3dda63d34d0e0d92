/*
 * Opens the program assembly's MultiPresenter.g.resources set and checks that the EULA entry for
 * each listed language is text starting with the RTF header.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;

namespace MultiPresenter.Tests
{
    public class StartTests
    {
        // AgreementWindow loads "/Eula/<lang>_eulaMultiPresenterD.rtf" for each language it picks; a missing one is a null stream.
        [Fact]
        public void EulaOfEachLanguageIsAnRtfResource()
        {
            var assembly = typeof(Manager.MP_SearchManager).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("MultiPresenter.g.resources")))
            {
                var entries = reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (Stream)e.Value);
                foreach (var language in new[] { "en", "de", "es", "fr", "it", "ja", "ko", "pt", "ru", "sv", "zh-Hans" })
                {
                    // Keys in this resource set are lowercase, so the language is lowercased
                    // (zh-Hans becomes zh-hans). A missing entry makes the indexer throw
                    // KeyNotFoundException.
                    var stream = entries["eula/" + language.ToLowerInvariant() + "_eulamultipresenterd.rtf"];
                    Assert.StartsWith(@"{\rtf1", new StreamReader(stream).ReadToEnd());
                }
            }
        }
    }
}
