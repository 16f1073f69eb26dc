/*
 * Tests the user settings code without WPF: the Cipher round trip and its null results for
 * unreadable input, DeSerializer's file and string round trips and its error behaviour, cloning
 * and equality of basemap lists, SetUserConfig's copying of properties, and HasInitialExtent.
 * UserConfig objects are created uninitialised, so every field starts at zero or null. Each test
 * writes into its own random temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using JalreRia.Data;
using JalreRia.Helpers;
using Xunit;

namespace JalreRia.Tests
{
    /// <summary>
    /// The user settings: stored secrets (Cipher), XML files (DeSerializer), the basemap list and
    /// the settings import. No WPF type is touched.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// UserConfig's constructor builds a UserConfigLayers, a list of Layers with a WPF Color,
        /// which Mono cannot load; the settings tests therefore start from uninitialised objects.
        /// </summary>
        private static UserConfig NewUserConfig()
        {
            // No constructor or field initializer runs, so ints and doubles are 0 and references
            // null; the initial-extent test depends on these zero starting values.
            return (UserConfig)FormatterServices.GetUninitializedObject(typeof(UserConfig));
        }

        [Fact]
        public void StoredSecretIsEncryptedAndReadBack()
        {
            string stored = new Cipher().Encrypt("Kennwort äöü");

            // Two encryptions of the same text give different results, yet a fresh Cipher still
            // decrypts one of them, so decryption does not depend on the instance that encrypted.
            Assert.NotEqual(stored, new Cipher().Encrypt("Kennwort äöü"));
            Assert.Equal("Kennwort äöü", new Cipher().Decrypt(stored));
        }

        [Fact]
        public void UnreadableSecretGivesNull()
        {
            Cipher cipher = new Cipher();
            string stored = cipher.Encrypt("Kennwort");

            Assert.Null(cipher.Encrypt(null));
            Assert.Null(cipher.Decrypt(null));
            // Text that is not Base64, well-formed Base64 that is not a stored secret, and a
            // stored secret cut short by eight characters all give null rather than an exception.
            Assert.Null(cipher.Decrypt("kein Base64!"));
            Assert.Null(cipher.Decrypt(Convert.ToBase64String(new byte[40])));
            Assert.Null(cipher.Decrypt(stored.Substring(0, stored.Length - 8)));
        }

        [Fact]
        public void SettingsFileIsWrittenAndReadBack()
        {
            UserConfigBasemaps basemaps = new UserConfigBasemaps
            {
                new Basemap { Name = "Luftbild", URI = "https://example.invalid/ImageServer", URLType = 1 },
                new Basemap { Name = "Stadtplan", URI = @"C:\Karten\Stadt.tpk" }
            };
            string file = Path.Combine(_folder, "Grundkarten.xml");

            new DeSerializer().SerializeObject(basemaps, file);
            UserConfigBasemaps read = new DeSerializer().DeSerializeObject<UserConfigBasemaps>(file);

            Assert.Equal(2, read.Count);
            // The list read back is a different instance, so this checks content equality.
            Assert.True(basemaps.Equals(read));
        }

        [Fact]
        public void XmlErrorsGiveDefaultsOrReachTheCallerAsDocumented()
        {
            DeSerializer deSerializer = new DeSerializer();
            string file = Path.Combine(_folder, "alt.xml");
            File.WriteAllText(file, "alt");

            // Serializing null leaves the existing file untouched.
            deSerializer.SerializeObject<Basemap>(null, file);
            Assert.Equal("alt", File.ReadAllText(file));
            // An empty path gives null, but unreadable XML and a missing file throw; ThrowsAny
            // also accepts subclasses of IOException such as FileNotFoundException.
            Assert.Null(deSerializer.DeSerializeObject<Basemap>(""));
            Assert.Throws<XmlException>(() => deSerializer.DeSerializeObject<Basemap>(file));
            Assert.ThrowsAny<IOException>(() => deSerializer.DeSerializeObject<Basemap>(Path.Combine(_folder, "fehlt.xml")));

            // The string variants do not throw: null becomes "" and truncated XML becomes null.
            Assert.Equal("", deSerializer.SerializeObjectToXmlString<Basemap>(null));
            Assert.Null(deSerializer.DeSerializeObjectFromXmlString<Basemap>("<Basemap><Name>a"));
        }

        [Fact]
        public void EditedBasemapsDifferFromTheirSnapshot()
        {
            UserConfigBasemaps basemaps = new UserConfigBasemaps { new Basemap { Name = "Luftbild", URI = "https://example.invalid/ImageServer" } };
            UserConfigBasemaps snapshot = (UserConfigBasemaps)basemaps.Clone();
            Assert.True(snapshot.Equals(basemaps));

            basemaps[0].URLType = 1;
            // The snapshot keeps 0, so Clone copied the items themselves rather than sharing them.
            Assert.Equal(0, snapshot[0].URLType);
            Assert.False(snapshot.Equals(basemaps));

            // Setting the value back makes the items equal again, so the next inequality comes
            // only from the extra item.
            basemaps[0].URLType = 0;
            basemaps.Add(new Basemap());
            Assert.False(snapshot.Equals(basemaps));

            Assert.True(basemaps.ContainsBasemapWithName("Luftbild"));
            // The name lookup is case-sensitive.
            Assert.False(basemaps.ContainsBasemapWithName("luftbild"));
        }

        [Fact]
        public void ImportedSettingsReplaceEveryField()
        {
            // Only writable public properties are filled and compared.
            PropertyInfo[] properties = typeof(UserConfig).GetProperties().Where(p => p.CanWrite).ToArray();
            UserConfig imported = NewUserConfig();
            foreach (PropertyInfo p in properties)
            {
                // Each property gets a value unlike its uninitialised default: strings their own
                // name, bools true, other value types 7 converted to their type, and reference
                // types a fresh uninitialised instance.
                p.SetValue(imported, p.PropertyType == typeof(string) ? p.Name
                    : p.PropertyType == typeof(bool) ? true
                    : p.PropertyType.IsValueType ? Convert.ChangeType(7, p.PropertyType)
                    : FormatterServices.GetUninitializedObject(p.PropertyType));
            }

            UserConfig current = NewUserConfig();
            current.SetUserConfig(imported);

            // For reference types without their own Equals this compares identity, so the copied
            // object must be the same instance; listing the names of any unequal properties makes
            // a failure readable.
            Assert.Empty(properties.Where(p => !Equals(p.GetValue(imported), p.GetValue(current))).Select(p => p.Name));
        }

        [Fact]
        public void InitialExtentNeedsAReferenceAndNumbers()
        {
            UserConfig config = NewUserConfig();
            // An uninitialised config has reference id 0, which does not count.
            Assert.False(config.HasInitialExtent());

            config.SpatialReferenceWkId = 25832;
            // Once a reference id is set, extents that are still 0 count as usable numbers.
            Assert.True(config.HasInitialExtent());

            config.InitialExtentYmax = double.NaN;
            Assert.False(config.HasInitialExtent());

            config.InitialExtentYmax = 5800000;
            // With Ymax back to a number, a reference id of int.MaxValue is still rejected.
            config.SpatialReferenceWkId = int.MaxValue;
            Assert.False(config.HasInitialExtent());
        }
    }
}
