// Part of the stand-in for the platform: the engine's option files. At start the engine loads the user
// and machine options into the option storage (SystemInstances.OptionStorage, part 015) from the
// settings folder, a folder under the user's application data; at shutdown it saves them there again.
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Core.Engine
{
    internal static class OptionFiles
    {
        private const string OPTION_STORAGE = "PELTELOR.ElreVia.Core.Options.IOptionStorage";

        /// <summary>The application data folder, then the product's path component.</summary>
        public static string GetSettingsFolder(IOEMCustomization oem)
        {
            string stProduct = oem != null ? oem.ProductPathComponent : null;
            if (string.IsNullOrEmpty(stProduct))
                stProduct = "ElreVia";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MakeValidFileName(stProduct));
        }

        /// <summary>One file a user in the settings folder, e.g. "john.opt".</summary>
        public static string GetUserOptionFilePath(string stSettingsFolder, string stUser)
        {
            if (string.IsNullOrEmpty(stUser))
                return null;
            return Path.Combine(stSettingsFolder, MakeValidFileName(stUser) + ".opt");
        }

        /// <summary>The machine options; on this machine they lie in the user's settings folder too.</summary>
        public static string GetMachineOptionFilePath(string stSettingsFolder)
        {
            return Path.Combine(stSettingsFolder, "Machine.opt");
        }

        private static IOptionStorage OptionStorage
        {
            get
            {
                ComponentManager manager = ComponentManager.Singleton;
                if (manager == null || !manager.InstanceFactory.IsSystemInstanceAvailable(OPTION_STORAGE))
                    return null;
                return manager.InstanceFactory.GetSystemInstance(OPTION_STORAGE) as IOptionStorage;
            }
        }

        /// <summary>Loads each root whose file exists; a file that can't be read leaves its root as it is.</summary>
        public static void Load(string stSettingsFolder)
        {
            IOptionStorage storage = OptionStorage;
            if (storage == null)
                return;
            LoadRoot(storage, OptionRoot.User, GetUserOptionFilePath(stSettingsFolder, Environment.UserName));
            LoadRoot(storage, OptionRoot.Machine, GetMachineOptionFilePath(stSettingsFolder));
        }

        /// <summary>Saves the user and machine roots; a root is written to its file only once it was saved whole.</summary>
        public static void Save(string stSettingsFolder)
        {
            IOptionStorage storage = OptionStorage;
            if (storage == null)
                return;
            SaveRoot(storage, OptionRoot.User, GetUserOptionFilePath(stSettingsFolder, Environment.UserName));
            SaveRoot(storage, OptionRoot.Machine, GetMachineOptionFilePath(stSettingsFolder));
        }

        private static void LoadRoot(IOptionStorage storage, OptionRoot root, string stFile)
        {
            if (stFile == null || !File.Exists(stFile))
                return;
            try
            {
                using (FileStream stream = new FileStream(stFile, FileMode.Open, FileAccess.Read))
                    storage.Load(root, stream);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Options not loaded from {0}: {1}", stFile, e.Message);
            }
        }

        private static void SaveRoot(IOptionStorage storage, OptionRoot root, string stFile)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                storage.Save(root, stream);
                Directory.CreateDirectory(Path.GetDirectoryName(stFile));
                File.WriteAllBytes(stFile, stream.ToArray());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Options not saved to {0}: {1}", stFile, e.Message);
            }
        }

        private static string MakeValidFileName(string stName)
        {
            foreach (char ch in Path.GetInvalidFileNameChars())
                stName = stName.Replace(ch, '_');
            return stName;
        }
    }
}
