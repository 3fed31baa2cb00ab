using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Program.Tests
{
    /// <summary>
    /// A package made by a test (parts 063, 113, 128, 012): a folder with the files of its items and
    /// its manifest (package.manifest) with one component, packed into a ".package" file.
    /// </summary>
    public class TestPackage
    {
        private readonly StringBuilder _items = new StringBuilder();

        public TestPackage(string stFolder)
        {
            Folder = stFolder;
            Id = Guid.NewGuid();
            Directory.CreateDirectory(stFolder);
        }

        public string Folder { get; private set; }
        public Guid Id { get; private set; }
        public string Version { get { return "1.0.0.0"; } }

        /// <summary>The argument of --uninstall of PackageManagerCLI: "guid;version".</summary>
        public string UninstallArgument
        {
            get { return Id.ToString("B") + ";" + Version; }
        }

        /// <summary>A file of the package that the item puts into the target folder.</summary>
        public TestPackage File(string stName, string stContent, string stTargetFolder)
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, stName), stContent);
            _items.AppendFormat("<File><TargetFolder>{0}</TargetFolder><Path>{1}</Path></File>", stTargetFolder, stName);
            return this;
        }

        /// <summary>A profile of the package (a profile file listing the plug-in assemblies).</summary>
        public TestPackage Profile(string stName, params string[] plugIns)
        {
            System.IO.File.WriteAllLines(Path.Combine(Folder, stName + ".profile"), plugIns);
            _items.AppendFormat("<Profile><Path>{0}.profile</Path></Profile>", stName);
            return this;
        }

        /// <summary>An item of another kind whose file the package holds: its element and the file copied in.</summary>
        public TestPackage Item(string stElement, string stFile)
        {
            System.IO.File.Copy(stFile, Path.Combine(Folder, Path.GetFileName(stFile)), true);
            _items.AppendFormat("<{0}><Path>{1}</Path></{0}>", stElement, Path.GetFileName(stFile));
            return this;
        }

        /// <summary>Writes the manifest; the package's name is "Test Package" and its items those added.</summary>
        public TestPackage WriteManifest()
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, "package.manifest"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Package><General><Id>" + Id.ToString("B") + "</Id><Version>" + Version +
                "</Version><Name>Test Package</Name><Vendor>Program.Tests</Vendor></General><Components><Component><General><Id>1</Id><Name>Main</Name></General><Items>" +
                _items + "</Items></Component></Components></Package>");
            return this;
        }

        /// <summary>Packs the folder into a ".package" file beside it; its path.</summary>
        public string Pack()
        {
            string stFile = Folder.TrimEnd(Path.DirectorySeparatorChar) + ".package";
            if (System.IO.File.Exists(stFile))
                System.IO.File.Delete(stFile);
            ZipFile.CreateFromDirectory(Folder, stFile);
            return stFile;
        }
    }
}
