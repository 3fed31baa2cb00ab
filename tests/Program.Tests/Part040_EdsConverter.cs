/*
 * Tests the EDS converter on copies of a test EDS file placed in a per-test temp folder. A copy
 * can have the lines of one key left out or extra sections appended. Import reads the file and
 * gives back the converter. Tests then check the converter's messages or the device description
 * XML it writes to a stream. Two tests install that XML in the device repository through the
 * converter of all formats and remove the device again in finally. The constructor starts the
 * platform and creates the folder, and Dispose deletes it with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 040, the EDS converter: the device repository (154) installs a CANopen EDS through it
    /// (by the ".eds" extension), and it reports files that it can't take.
    /// </summary>
    public class Part040_EdsConverter : IDisposable
    {
        /// <summary>
        /// This component is the converter of all formats, which picks a converter by the file's
        /// extension.
        /// </summary>
        private static readonly Guid AllConvertersGuid = new Guid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}");
        /// <summary>
        /// This component is the EDS converter itself, created directly by Import.
        /// </summary>
        private static readonly Guid EdsConverterGuid = new Guid("{9D85D9DF-EDB2-4e13-A1B2-09E24D558CBB}");

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part040_" + Guid.NewGuid().ToString("N"));

        public Part040_EdsConverter()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // The delete is recursive, so copied EDS files, icons and anything imported into the
            // folder are removed.
            Directory.Delete(_stFolder, true);
        }

        private static IDeviceRepository3 Repository
        {
            // The lookup is by the IDeviceRepository name, and the instance is cast to
            // IDeviceRepository3 for ImportDevice with a source and for Sources.
            get { return (IDeviceRepository3)SystemInstances.Get(typeof(IDeviceRepository).FullName); }
        }

        /// <summary>A copy of the test EDS in the test's folder, with the lines of the key left out.</summary>
        private string Eds(string stFileName, string stLeaveOutKey)
        {
            string stPath = Path.Combine(_stFolder, stFileName);
            // Only lines that start with the key followed by "=" are dropped, so "VendorNumber"
            // drops "VendorNumber=..." but keeps "VendorNumberX=...". A null key copies every
            // line. The copy's file name can differ from the source name, which lets a test give
            // it a .txt extension.
            File.WriteAllLines(stPath, File.ReadAllLines(Path.Combine(Platform.BinFolder, "Data", "Eds", "Part040Node.eds"))
                .Where(l => stLeaveOutKey == null || !l.StartsWith(stLeaveOutKey + "=")));
            return stPath;
        }

        private static IDeviceDescriptionConverter3 Import(string stPath, out bool bImported)
        {
            // The file stream is closed once Import returns, so everything the caller later asks
            // of the returned converter must come from what Import read.
            IDeviceDescriptionConverter3 converter = (IDeviceDescriptionConverter3)ComponentManager.Singleton.CreateInstance(EdsConverterGuid);
            using (FileStream stream = File.OpenRead(stPath))
                bImported = converter.Import(stream, stPath);
            return converter;
        }

        [Fact]
        public void EdsInstalledInTheRepositoryIsListedWithVendorProductAndPdos()
        {
            string stPath = Eds("Part040Node.eds", null);

            // As the Device Repository dialog installs a file: the repository's converter of all
            // formats picks the EDS converter by the extension; its description is imported.
            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            XmlDocument doc = new XmlDocument();
            IDeviceIdentification id = null;
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            // The test EDS yields exactly one device description.
            Assert.Equal(1, converter.DeviceDescriptionCount);
            using (MemoryStream stream = new MemoryStream())
            {
                Assert.Equal("Part040 IO Node", converter.GetDeviceDescription(0, stream));
                // The position is rewound before each read of the same stream. Without that,
                // XmlDocument.Load and then ImportDevice would start at the end and read nothing.
                stream.Position = 0;
                doc.Load(stream);
                stream.Position = 0;
                // The description goes to the repository's first source, with the test folder
                // passed as the last argument.
                id = Repository.ImportDevice(stream, Repository.Sources[0], _stFolder);
            }
            try
            {
                // Single fails if the imported identification matches no installed device or more
                // than one.
                IDeviceDescription desc = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceIdentification.Equals(id));
                Assert.Equal("Part040 IO Node", desc.DeviceInfo.Name);
                Assert.Equal("Part040 Vendor", desc.DeviceInfo.Vendor);
                Assert.Equal("00000340_00000040", id.Id);

                // The PDOs of the EDS: TPDO1 maps 0x2000 sub 1, RPDO1 maps 0x2100 sub 1.
                List<string> names = doc.SelectNodes("//Parameter/Name").Cast<XmlElement>().Select(e => e.InnerText).ToList();
                Assert.Contains("Inputs 1-8", names);
                Assert.Contains("Outputs 1-8", names);
            }
            finally
            {
                // Removing the device in finally keeps it from staying installed for other tests
                // when an assertion fails.
                Repository.RemoveDevice(id, null);
            }
        }

        [Fact]
        public void IconBesideTheEdsIsTheInstalledDevicesIcon()
        {
            string stPath = Eds("Part040Node.eds", null);
            // The icon has the same base name as the EDS and sits beside it. Both Icon and Image
            // are expected to be filled from it.
            using (FileStream icon = File.Create(Path.Combine(_stFolder, "Part040Node.ico")))
                System.Drawing.SystemIcons.Application.Save(icon);

            IDeviceDescriptionConverter converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(AllConvertersGuid);
            IDeviceIdentification id;
            using (FileStream file = File.OpenRead(stPath))
                Assert.True(converter.Import(file, stPath));
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                stream.Position = 0;
                id = Repository.ImportDevice(stream, Repository.Sources[0], _stFolder);
            }
            try
            {
                IDeviceDescription desc = Repository.GetAllDevices().Cast<IDeviceDescription>().Single(d => d.DeviceIdentification.Equals(id));
                Assert.NotNull(desc.DeviceInfo.Icon);
                Assert.NotNull(desc.DeviceInfo.Image);
            }
            finally
            {
                Repository.RemoveDevice(id, null);
            }
        }

        [Fact]
        public void EdsWithoutVendorNumberGivesCANopenNoVendorNumber()
        {
            bool bImported;
            // The VendorNumber line is left out, so the file still imports but carries a warning.
            IDeviceDescriptionConverter3 converter = Import(Eds("Part040NoVendor.eds", "VendorNumber"), out bImported);

            Assert.True(bImported);
            Assert.Contains(((IDeviceDescriptionConverterMessages)converter).Messages,
                m => m.Severity == DeviceDescriptionMessageSeverity.Warning && m.Message == "The EDS file has no vendor number.");
        }

        /// <summary>A DCF's start-up SDO of a signed type whose value is in hex (ParameterValue=0x10 of an INTEGER16) is
        /// sent with that value, 16 (the hex text, already in IEC form 16#10, failed the decimal parse: 0).</summary>
        [Fact]
        public void DcfValueOfASignedObjectInHexIsTheStartupSdosValue()
        {
            string stPath = Eds("Part040Node.eds", null);
            // The leading "\n" starts the new section on its own line even if the copied file has
            // no trailing newline. Object 0x2200 has data type 0x0003 and ParameterValue 0x10,
            // which is 16 in decimal.
            File.AppendAllText(stPath, "\n[2200]\nParameterName=Offset\nObjectType=0x7\nDataType=0x0003\nAccessType=rw\nDefaultValue=0\nParameterValue=0x10\nPDOMapping=0\n\n[DeviceComissioning]\nNodeId=2\nNodeName=Node\n");
            bool bImported;
            IDeviceDescriptionConverter3 converter = Import(stPath, out bImported);
            XmlDocument doc = new XmlDocument();
            using (MemoryStream stream = new MemoryStream())
            {
                converter.GetDeviceDescription(0, stream);
                stream.Position = 0;
                doc.Load(stream);
            }
            // The XPath picks the Value element of the Offset parameter's Default, and its text
            // must be the decimal 16.
            Assert.Equal("16", doc.SelectSingleNode("//Parameter[Name='Offset']/Default/Element[@name='Value']").InnerText);
        }

        [Fact]
        public void FileThatIsNoEdsGivesNoEDSFile()
        {
            bool bImported;
            // The content is the valid test EDS, but the .txt extension makes the converter refuse
            // it.
            IDeviceDescriptionConverter3 converter = Import(Eds("Part040Node.txt", null), out bImported);

            Assert.False(bImported);
            // The comparison of the whole sequence means the refusal is the only message.
            Assert.Equal(new[] { "The file is no EDS file." }, ((IDeviceDescriptionConverterMessages)converter).Messages.Select(m => m.Message));
        }
    }
}
