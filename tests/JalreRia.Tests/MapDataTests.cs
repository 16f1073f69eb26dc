/*
 * Checks map-related data and helpers: basemap kinds derived from their URIs, the symbol catalogue
 * built from a temporary folder of name lists and empty image files, the mapping of old symbol
 * file names, the scale bar's rounding reached through reflection, and the versions text. Each
 * test gets a new random temporary folder that Dispose deletes recursively. The versions test
 * briefly switches the working directory into that folder and restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.Models;
using JalreRia.Models.TacticalSymbol;
using Xunit;

namespace JalreRia.Tests
{
    /// <summary>
    /// Basemap kinds, the tactical-symbol catalogue and its old file names, the scale bar's
    /// rounding, the enum spellings and the versions text. No WPF type is touched.
    /// </summary>
    public class MapDataTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so this initializer gives each test its own empty
        /// folder.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void BasemapKindFollowsItsUri()
        {
            BasemapItem tiled = new BasemapItem("Stadtplan", "HTTPS://example.invalid/MapServer", true);
            BasemapItem image = new BasemapItem("Luftbild", "http://example.invalid/ImageServer", false);
            BasemapItem local = new BasemapItem("Lokal", @"C:\Karten\Stadt.TPK", false);
            BasemapItem other = new BasemapItem("Paket", @"C:\Karten\Stadt.mpk", true);

            // The URI decides validity regardless of the third constructor argument: the
            // upper-case "HTTPS" and ".TPK" still count, while the ".mpk" file is rejected.
            Assert.Equal(new[] { true, true, true, false }, new[] { tiled, image, local, other }.Select(b => b.IsUriValid));
            // The flag passed in does not decide tiling either: "Lokal" was passed false and is
            // tiled, "Paket" was passed true and is not, because its URI is invalid.
            Assert.Equal(new[] { true, false, true, false }, new[] { tiled, image, local, other }.Select(b => b.IsTiled));
            Assert.Equal(new[] { true, true, false, false }, new[] { tiled, image, local, other }.Select(b => b.IsOnline));
            Assert.EndsWith("ArcGISTiledMapServiceLayer 'HTTPS://example.invalid/MapServer'", tiled.GetBasemapInfo());
            Assert.EndsWith("ArcGISImageServiceLayer 'http://example.invalid/ImageServer'", image.GetBasemapInfo());
            Assert.EndsWith(@"ArcGISLocalTiledLayer 'C:\Karten\Stadt.TPK'", local.GetBasemapInfo());
            // An invalid basemap reports only the plain label, with no layer type or URI.
            Assert.Equal("Basiskarte", other.GetBasemapInfo());
        }

        [Fact]
        public void SymbolCatalogueNamesFoldersAndFilesFromTheNameLists()
        {
            // The root name list maps the group folder to "Feuerwehr", and the group's own list
            // maps LF.png to "Loeschfahrzeug"; DLK.png has no entry and Anhaenger has no list.
            string group = Directory.CreateDirectory(Path.Combine(_folder, "07 Feuerwehr")).FullName;
            Directory.CreateDirectory(Path.Combine(group, "Anhaenger"));
            File.WriteAllText(Path.Combine(_folder, "Names_0049.txt"), "07 Feuerwehr=Feuerwehr\r\n");
            File.WriteAllText(Path.Combine(group, "Names_0049.txt"), "LF.png=Loeschfahrzeug\r\n");
            File.WriteAllText(Path.Combine(group, "LF.png"), "");
            File.WriteAllText(Path.Combine(group, "DLK.png"), "");

            TacticalSymbolItemProvider provider = new TacticalSymbolItemProvider(GraphicsUtil.GetSymbolNameDict(_folder));
            // The name-list files in the root do not become items, so the group folder is the only
            // one.
            TacticalSymbolDirectoryItem fire = Assert.IsType<TacticalSymbolDirectoryItem>(Assert.Single(provider.GetItems(_folder)));

            Assert.Equal("Feuerwehr", fire.Name);
            // The subfolder comes first among the group's items, ahead of the images.
            Assert.IsType<TacticalSymbolDirectoryItem>(fire.TacticSymbolItems[0]);
            // The files are sorted before comparing, because their order is not part of the test;
            // DLK.png keeps its file name because no entry names it.
            Assert.Equal(new[] { "DLK.png", "Loeschfahrzeug" }, fire.TacticSymbolItems.Skip(1).Select(i => i.Name).OrderBy(n => n));
            // A folder without a name list gives null, not an empty dictionary.
            Assert.Null(GraphicsUtil.GetSymbolNameDict(Path.Combine(_folder, "Anhaenger")));
        }

        [Theory]
        [InlineData("00 Sonstiges", "00 Abschnitt 12.png", "/", "00 Einsatzabschnittssymbole (gelb)/Einsatzabschnitt 12.png")]
        [InlineData("00 Sonstiges", "03 Abschnitt 5.png", "\\", "04 besondere Einsatzabschnittssymbole (rot)\\besonderer Einsatzabschnitt 05.png")]
        [InlineData("00 Sonstiges", "Abschnitt.png", "/", "00 Sonstiges/Abschnitt.png")]
        [InlineData("02 Feuerwehr", "LF 5.png", "/", "07 Feuerwehr/LF 5.png")]
        [InlineData("29 Eigene", "Zelt.png", "/", "29 Eigene/Zelt.png")]
        public void OldSymbolFileNamesMapToTheCurrentCatalogue(string group, string file, string separator, string current)
        {
            // The cases show "Abschnitt" files under "00 Sonstiges" moved to the yellow or red
            // section groups by their number prefix, with the section number padded to two digits
            // ("5" becomes "05"), "02 Feuerwehr" becoming "07 Feuerwehr", and unmatched names
            // kept; the separator argument joins folder and file.
            Assert.Equal(current, GraphicsUtil.CurrentRelativeIconFileName(group, file, separator));
        }

        [Fact]
        public void ScaleBarLengthIsRoundedDownToItsLeadingDigit()
        {
            ScaleBarViewModel scaleBar = new ScaleBarViewModel(null);
            // GetRoundedValue is a private instance method, so it is found and called through
            // reflection.
            MethodInfo round = typeof(ScaleBarViewModel).GetMethod("GetRoundedValue", BindingFlags.Instance | BindingFlags.NonPublic);

            // Expected pairs: 1234567 gives 1200000, 3456 gives 3000, 87 gives 80, 7.9 gives 7,
            // 0.5 stays 0.5, and NaN gives 0; Invoke returns a boxed double, which is unboxed for
            // the comparison.
            Assert.Equal(new[] { 1200000, 3000, 80, 7, 0.5, 0 },
                new[] { 1234567, 3456, 87, 7.9, 0.5, double.NaN }.Select(v => (double)round.Invoke(scaleBar, new object[] { v })));
        }

        [Fact]
        public void VersionsTextNamesTheProgramAndTheLibrariesBesideIt()
        {
            Assert.Equal("BriroNix.Command 4 ArcGIS-Lagekarte, Preview-Version 1.0.0.0", AppVersions.Instance.TCAMVersion);

            // The library list reaches AppLocations, which creates its documents folder; Mono has no
            // common documents folder, so that folder is made relative to the temporary one.
            string workingFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _folder;
            string libraries;
            try
            {
                libraries = AppVersions.Instance.ThirdPartyLibraryInfo();
            }
            finally
            {
                // Restoring the directory in finally keeps later tests working even if the library
                // list throws.
                Environment.CurrentDirectory = workingFolder;
            }

            // The expected NLog version is read from the loaded assembly's file, so it follows
            // whichever NLog build the tests use.
            string nlog = FileVersionInfo.GetVersionInfo(typeof(NLog.Logger).Assembly.Location).FileVersion;
            // The leading newline shows that the NLog entry starts its own line after some earlier
            // text.
            Assert.Contains(Environment.NewLine + "NLog for .NET Framework 4.6 " + nlog, libraries);
            Assert.DoesNotContain("DryIoc", libraries);
        }
    }
}
