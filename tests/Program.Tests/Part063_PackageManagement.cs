/*
 * Drives the package engine through its public members and, by reflection, some internal ones.
 * Each test writes a package into a fresh temporary root, loads it from a zipped stream or from
 * its extracted manifest, and checks what the engine installs, keeps or refuses. The constructor
 * starts the platform and creates the root before any test touches the engine, and Dispose deletes
 * the root with everything written under it. LoadManifest can rewrite the manifest text with a
 * plain string replace before loading, which is how the tests put in annotations, strings or
 * unknown items.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PackageManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 063, the package engine (system instance IPackageEngine): packages made by the test,
    /// loaded, installed item by item into the device repository of part 154 and the library
    /// repository of part 027, and uninstalled.
    /// </summary>
    public class Part063_PackageManagement : IDisposable
    {
        /// <summary>
        /// A new GUID in the folder name gives each test instance a root of its own, so tests never
        /// share files under the temp folder.
        /// </summary>
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part063_" + Guid.NewGuid().ToString("N"));

        public Part063_PackageManagement()
        {
            Platform.Start();
            Directory.CreateDirectory(_stRoot);
        }

        public void Dispose()
        {
            Directory.Delete(_stRoot, true);
        }

        /// <summary>
        /// The engine is looked up on each access, so it is only read after the constructor's
        /// Platform.Start.
        /// </summary>
        private static IPackageEngine Engine
        {
            get { return SystemInstances.Get<IPackageEngine>(); }
        }

        [Fact]
        public void ADeviceDescriptionAndALibraryInstallIntoTheirRepositoriesAndUninstall()
        {
            // The test controller's description under an id of its own, and a library of its own.
            string stSuffix = Guid.NewGuid().ToString("N").Substring(0, 4);
            // The suffix is the first four hex digits of a new GUID, so the device id and library
            // title differ from run to run; suffix 3fa2, for example, gives the id "0063 3fa2".
            string stDeviceId = "0063 " + stSuffix;
            string stDevice = Path.Combine(_stRoot, "Part063Plc.devdesc.xml");
            // The replace needs the exact text <Id>1000 0001</Id>; without it the copy keeps the
            // old id, and the lookup by stDeviceId below finds nothing.
            File.WriteAllText(stDevice, File.ReadAllText(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml")).Replace("<Id>1000 0001</Id>", "<Id>" + stDeviceId + "</Id>"));
            string stLibrary = Path.Combine(_stRoot, "Part063Lib.library");
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stLibrary + "', False)\npi = lib.get_project_info()\n" +
                "pi.title = 'Part063Lib" + stSuffix + "'\npi.company = 'Program.Tests'\npi.version = System.Version('1.0.0.0')\nlib.save()\nlib.close()\n");
            Directory.CreateDirectory(Path.Combine(Platform.BinFolder, "Managed Libraries"));
            // The package holds two items, one per repository; Pack below zips the folder for
            // LoadCompressedPackage.
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).Item("DeviceDescription", stDevice).Item("Library", stLibrary).WriteManifest();

            IPackage loaded;
            using (Stream stream = File.OpenRead(package.Pack()))
                loaded = Engine.LoadCompressedPackage(stream);
            // Install reports success as a bool, so a failed install fails here, before the
            // repositories are checked.
            Assert.True(Engine.Install(Engine.CreateContext(loaded)));

            IDeviceRepository devices = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            IDeviceIdentification deviceId = devices.CreateDeviceIdentification(4096, stDeviceId, "1.0.0.0");
            IManagedLibraryManager libraries = (IManagedLibraryManager)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"));
            Assert.NotNull(devices.GetDevice(deviceId));
            Assert.NotNull(libraries.GetLibrary(libraries.GetRepository(0), "Part063Lib" + stSuffix + ", 1.0.0.0 (Program.Tests)"));

            // The installed package is found again by the id and version the builder gave it, not
            // through the loaded object.
            Engine.Uninstall(Engine.GetInstalledPackage(package.Id, new Version(package.Version)));

            // Uninstall has to take out both items and the package's own record.
            Assert.Null(devices.GetDevice(deviceId));
            Assert.Null(libraries.GetLibrary(libraries.GetRepository(0), "Part063Lib" + stSuffix + ", 1.0.0.0 (Program.Tests)"));
            Assert.Null(Engine.GetInstalledPackage(package.Id, new Version(package.Version)));
        }

        /// <summary>The package designer's Save: the manifest of the package written into its folder.</summary>
        private static void SaveManifest(IPackage package)
        {
            package.GetType().Assembly.GetType("PELTELOR.ElreVia.PackageManagement.Serializer")
                .GetMethod("CreatePackageManifest", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { package });
        }

        /// <summary>
        /// With stOld null the manifest loads as written. Otherwise every occurrence of stOld is
        /// replaced with stNew, and the change stays in the file for later loads of the same
        /// package.
        /// </summary>
        private static IPackage LoadManifest(TestPackage package, string stOld = null, string stNew = null)
        {
            string stManifest = Path.Combine(package.Folder, "package.manifest");
            if (stOld != null)
                File.WriteAllText(stManifest, File.ReadAllText(stManifest).Replace(stOld, stNew));
            using (Stream stream = File.OpenRead(stManifest))
                return Engine.LoadExtractedPackage(stream, package.Folder);
        }

        [Fact]
        public void AnAnnotationWithALessThanSignIsSavedIntoAManifestThatLoadsAgain()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).File("a.txt", "a", _stRoot).WriteManifest();
            // Saving writes the manifest again from the loaded package, so the < read in must be
            // escaped once more for the second load to parse and return the plain character.
            SaveManifest(LoadManifest(package, "<Name>Main</Name>", "<Name>Main</Name><Annotation>Speed &lt; 10</Annotation>"));

            Assert.Equal("Speed < 10", LoadManifest(package).Components[0].Annotation);
        }

        [Fact]
        public void AStringKeepsItsNeutralTextWhenItsOnlyLanguageIsDeleted()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).WriteManifest();
            // String S1 is inserted ahead of General with a neutral text and one German
            // localization.
            IPackage loaded = LoadManifest(package, "<Package><General>", "<Package><Strings><String Id=\"S1\"><Neutral>Main</Neutral>" +
                "<Localized Culture=\"de\">Haupt</Localized></String></Strings><General>");
            // StringTable is read by reflection with both public and non-public flags, since the
            // shown interface offers no such member.
            object strings = loaded.GetType().GetProperty("StringTable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(loaded);
            System.Globalization.CultureInfo german = new System.Globalization.CultureInfo("de");
            strings.GetType().GetMethod("DeleteLanguage").Invoke(strings, new object[] { german });

            // With German deleted, asking for S1 in German must fall back to the neutral "Main"
            // instead of returning "Haupt" or failing.
            Assert.Equal("Main", strings.GetType().GetMethod("GetLocalizedString", new[] { typeof(string), typeof(System.Globalization.CultureInfo) }).Invoke(strings, new object[] { "S1", german }));
        }

        [Fact]
        public void AnItemOfAnUnknownKindIsRefused()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).WriteManifest();
            string stManifest = Path.Combine(package.Folder, "package.manifest");
            // This relies on the written manifest containing an empty <Items></Items>; the Printer
            // element is no known item kind.
            File.WriteAllText(stManifest, File.ReadAllText(stManifest).Replace("<Items></Items>", "<Items><Printer /></Items>"));

            // Validation during loading must throw XmlSchemaException for the unknown element.
            using (Stream stream = File.OpenRead(stManifest))
                Assert.Throws<XmlSchemaException>(() => Engine.LoadExtractedPackage(stream, package.Folder));
        }

        [Fact]
        public void AnArchiveEntryOutsideTheExtractionFolderIsRefused()
        {
            string stFile = Path.Combine(_stRoot, "evil.package");
            // The entry name "../outside.txt" leads one folder above wherever the archive is
            // extracted.
            using (ZipArchive zip = ZipFile.Open(stFile, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("../outside.txt").Open()))
                writer.Write("outside");

            // Loading must refuse the archive with a FormatException.
            using (Stream stream = File.OpenRead(stFile))
                Assert.Throws<FormatException>(() => Engine.LoadCompressedPackage(stream));
        }
    }
}
