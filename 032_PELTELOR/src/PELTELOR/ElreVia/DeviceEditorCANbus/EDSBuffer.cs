/*
 * Caches parsed EDS files under the full path of the stream that their repository reference opens.
 * It also caches the object dictionaries built from them, keyed by EDS file object plus the
 * sequence of plugged modules. Every lookup returns null on a miss, so callers build the item
 * themselves and store it with SaveToBuffer. Both tables are static and keep their entries until
 * Clear empties them together.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.CanEds;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Keeps the EDS files read from the device repository (by their file) and the object
    /// dictionaries made from them (by file and plugged modules), until a description is
    /// installed or updated (Clear).
    /// </summary>
    internal static class EDSBuffer
    {
        private static readonly Dictionary<string, ICanEdsFile> s_files = new Dictionary<string, ICanEdsFile>();
        private static readonly Dictionary<ICanEdsFile, Dictionary<string, ObjectDictionary>> s_dictionaries = new Dictionary<ICanEdsFile, Dictionary<string, ObjectDictionary>>();

        /// <summary>The path of the referenced file; null where it is no file.</summary>
        private static string FileKey(IRepositoryFileReference reference)
        {
            // Each lookup or save opens the referenced stream only to read its path and then
            // disposes it at once. A stream that is not a FileStream yields null, and such files
            // are never buffered.
            using (Stream stream = reference.OpenFileStream())
            {
                FileStream file = stream as FileStream;
                return file != null ? file.Name : null;
            }
        }

        /// <summary>
        /// Builds the key from module ID and number in list order: modules (5,1) then (7,2) give
        /// "5/1;7/2;", and the reverse order gives a different key. A null list and an empty list
        /// both give the empty key and share one entry. Every element must be a RemoteModules, or
        /// the foreach cast throws.
        /// </summary>
        private static string ModulesKey(ArrayList modules)
        {
            string stKey = string.Empty;
            if (modules != null)
            {
                foreach (RemoteModules module in modules)
                    stKey += module.uiModuleID + "/" + module.uiModuleNumber + ";";
            }
            return stKey;
        }

        public static ICanEdsFile GetEDSFile(IRepositoryFileReference reference)
        {
            string stKey = FileKey(reference);
            ICanEdsFile file;
            return stKey != null && s_files.TryGetValue(stKey, out file) ? file : null;
        }

        public static void SaveToBuffer(ICanEdsFile file, IRepositoryFileReference reference)
        {
            string stKey = FileKey(reference);
            if (stKey != null)
                s_files[stKey] = file;
        }

        public static ObjectDictionary GetObjectDictionary(ICanEdsFile file, ArrayList modules)
        {
            Dictionary<string, ObjectDictionary> byModules;
            ObjectDictionary od;
            if (file != null && s_dictionaries.TryGetValue(file, out byModules) && byModules.TryGetValue(ModulesKey(modules), out od))
                return od;
            return null;
        }

        public static void SaveToBuffer(ICanEdsFile file, ArrayList modules, ObjectDictionary od)
        {
            if (file == null)
                return;
            Dictionary<string, ObjectDictionary> byModules;
            if (!s_dictionaries.TryGetValue(file, out byModules))
                s_dictionaries[file] = byModules = new Dictionary<string, ObjectDictionary>();
            byModules[ModulesKey(modules)] = od;
        }

        public static void Clear()
        {
            s_files.Clear();
            s_dictionaries.Clear();
        }
    }
}
