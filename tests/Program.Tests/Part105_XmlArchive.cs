/*
 * Tests the XML archive components, whose writers and readers are created through the component
 * manager from the GUIDs below. Each test builds an option key tree, writes it into a memory
 * stream as UTF-8 text, and either checks that text or reads it back through a matching reader.
 * AssertSameTree then compares the two trees recursively. Other tests feed hand-written or altered
 * documents and unsupported values, and assert the exception type and message for each.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.XmlArchive;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 105, the XML archive: the writer and reader that the parts create by their type GUIDs
    /// write an object tree (option keys of part 015 holding values of many types) and read it
    /// back; malformed documents, unknown types and unsupported values are refused.
    /// </summary>
    public class Part105_XmlArchive
    {
        /// <summary>
        /// Each test reads with the reader that pairs with its writer: the plain XML pair, or the
        /// compact pair.
        /// </summary>
        private static readonly Guid XmlWriterGuid = new Guid("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");
        private static readonly Guid XmlReaderGuid = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");
        private static readonly Guid CompactWriterGuid = new Guid("{47B44770-18B8-4f47-92CC-AD8DD6B5B1B9}");
        private static readonly Guid CompactReaderGuid = new Guid("{6F129F88-6420-403f-B776-7752427BD61F}");
        private static readonly Guid OptionKeyGuid = new Guid("{54DD0EAC-A6D8-46f2-8C27-2F43C7E49861}");

        /// <summary>
        /// Has no archive support, so writing it triggers ObjectNotSerializableException.
        /// </summary>
        private class NotArchivable
        {
        }

        private static IOptionKey NewKey()
        {
            // The platform must be started before the component manager can create any instance.
            Platform.Start();
            return (IOptionKey)ComponentManager.Singleton.CreateInstance(OptionKeyGuid);
        }

        private static string Write(Guid writerGuid, IArchivable root)
        {
            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(writerGuid);
            using (MemoryStream stream = new MemoryStream())
            {
                // The writer encodes into the stream as UTF-8, so the bytes are decoded back with
                // the same encoding.
                writer.Initialize(stream, Encoding.UTF8);
                writer.Save(root);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static IArchiveReader Reader(Guid readerGuid, string stXml)
        {
            IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(readerGuid);
            // The reader only gets its input stream here; Load or Fill is called later by the
            // test.
            reader.Initialize(new MemoryStream(Encoding.UTF8.GetBytes(stXml)));
            return reader;
        }

        /// <summary>
        /// Recursive comparison of names, values, value types and sub-keys.
        /// </summary>
        private static void AssertSameTree(IOptionKey expected, IOptionKey actual)
        {
            // Both name lists are sorted, so the enumeration order of the two keys does not
            // matter.
            Assert.Equal(expected.ValueNames.OrderBy(s => s), actual.ValueNames.OrderBy(s => s));
            foreach (string stValue in expected.ValueNames)
            {
                object e = expected[stValue], a = actual[stValue];
                // Collections are compared element by element as object sequences.
                if (e is ICollection)
                    Assert.Equal(((IEnumerable)e).Cast<object>(), ((IEnumerable)a).Cast<object>());
                else
                    Assert.Equal(e, a);
                // Element-wise equality would accept an int[] read back as an ArrayList, so the
                // runtime types are checked as well.
                Assert.Equal(e == null ? null : e.GetType(), a == null ? null : a.GetType());
            }
            Assert.Equal(expected.SubKeyNames.OrderBy(s => s), actual.SubKeyNames.OrderBy(s => s));
            foreach (string stSub in expected.SubKeyNames)
                AssertSameTree(expected.OpenSubKey(stSub), actual.OpenSubKey(stSub));
        }

        /// <summary>
        /// Covers edge cases: markup characters, a double space and a newline in text, an empty
        /// string, null, extreme integers, an array with a null element, a mixed ArrayList, nested
        /// keys and an empty sub-key.
        /// </summary>
        private static IOptionKey SampleTree()
        {
            IOptionKey root = NewKey();
            root["Text"] = "two  spaces, <tags> & \"quotes\"\nand a second line";
            root["Empty"] = "";
            root["Int"] = -42;
            root["Long"] = long.MaxValue;
            root["UShort"] = (ushort)65535;
            root["Byte"] = (byte)200;
            root["Double"] = 0.1 + 1.0 / 3.0;
            root["Float"] = 1.5f;
            root["Decimal"] = 12.345m;
            root["Bool"] = true;
            root["Char"] = 'x';
            root["Guid"] = new Guid("{6A1D2F55-0C3B-4B5E-9E7A-55C0F1D2E3A4}");
            root["Null"] = null;
            root["Ints"] = new[] { 1, -2, int.MaxValue };
            root["Strings"] = new[] { "a", null, "c" };
            root["Bytes"] = new byte[] { 0, 127, 255 };
            root["List"] = new ArrayList { "one", 2, false };
            IOptionKey sub = root.CreateSubKey("Sub");
            sub["Name"] = "inner";
            sub.CreateSubKey("Deeper")["Flags"] = new[] { true, false };
            root.CreateSubKey("EmptyKey");
            return root;
        }

        [Fact]
        public void WrittenTree_IsReadBackEqual()
        {
            IOptionKey root = SampleTree();
            // The thread culture is saved and restored in finally so later tests on this thread
            // keep their culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string stXml;
            IOptionKey loaded;
            try
            {
                // The text is culture independent: written under one culture, read under another.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                stXml = Write(XmlWriterGuid, (IArchivable)root);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                loaded = (IOptionKey)Reader(XmlReaderGuid, stXml).Load();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // xml:space="preserve" keeps the double space and newline of "Text". The root element
            // names the key type by its GUID in braces.
            Assert.Contains("<Single xml:space=\"preserve\" Type=\"" + OptionKeyGuid.ToString("B") + "\" Method=\"IArchivable\">", stXml);
            // 0.1 + 1.0/3.0 is written with a dot, not the German comma, and with enough digits to
            // parse back to the same double.
            Assert.Contains("Type=\"double\">0.43333333333333335<", stXml);
            AssertSameTree(root, loaded);
        }

        [Fact]
        public void CompactArchive_StoresPrimitiveArraysAsBase64_AndReadsThemBack()
        {
            IOptionKey root = NewKey();
            root["Ints"] = new[] { 1, 2, 3 };
            root["Strings"] = new[] { "x", "y" };
            string stXml = Write(CompactWriterGuid, (IArchivable)root);
            // Here the int array is stored as a single Base64 text node rather than as separate
            // elements.
            Assert.Contains("<Array Type=\"int\">AQAAAAIAAAADAAAA</Array>", stXml);
            IOptionKey loaded = (IOptionKey)Reader(CompactReaderGuid, stXml).Load();
            AssertSameTree(root, loaded);
        }

        [Fact]
        public void CompactArchive_ReadsBoolAndCharArraysBackWhole()
        {
            IOptionKey root = NewKey();
            // The element types must survive as well, because AssertSameTree also compares value
            // types.
            root["Flags"] = new[] { true, false, true };
            root["Chars"] = new[] { 'a', 'b', 'c' };
            string stXml = Write(CompactWriterGuid, (IArchivable)root);
            IOptionKey loaded = (IOptionKey)Reader(CompactReaderGuid, stXml).Load();
            AssertSameTree(root, loaded);
        }

        [Fact]
        public void Fill_SetsTheStoredValuesIntoAnExistingObject()
        {
            IOptionKey root = SampleTree();
            string stXml = Write(XmlWriterGuid, (IArchivable)root);
            IOptionKey target = NewKey();
            // Fill writes the stored values into the existing, empty target instead of creating a
            // new key.
            Reader(XmlReaderGuid, stXml).Fill((IArchivable)target);
            AssertSameTree(root, target);
        }

        [Fact]
        public void MalformedDocuments_AreRefused()
        {
            Platform.Start();
            // The schema error message starts with this fixed sentence, followed by details.
            XmlSchemaException e = Assert.Throws<XmlSchemaException>(() => Reader(XmlReaderGuid, "<Bogus Name=\"x\" />").Load());
            Assert.StartsWith("The archive does not follow the XML archive schema.", e.Message);
            Assert.Throws<XmlSchemaException>(() => Reader(XmlReaderGuid, "<Single Type=\"int\" Method=\"Magic\">1</Single>").Load());
            Assert.Throws<XmlSchemaException>(() => Reader(XmlReaderGuid,
                "<Dictionary Type=\"System.Collections.Hashtable\"><Entry><Value><Null /></Value></Entry></Dictionary>").Load());
            // A truncated end tag fails in the XML parser itself, so the exception is
            // XmlException, not XmlSchemaException.
            Assert.Throws<System.Xml.XmlException>(() => Reader(XmlReaderGuid, "<Single Type=\"int\">1</Sing").Load());
            // Only types of the framework's core library may be named by their type name.
            Assert.Throws<TypeLoadException>(() => Reader(XmlReaderGuid,
                "<Single Type=\"Program.Tests.Part105_XmlArchive, Program.Tests\" />").Load());
            // Load on a reader without Initialize has no stream and throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ((IArchiveReader)ComponentManager.Singleton.CreateInstance(XmlReaderGuid)).Load());
        }

        [Fact]
        public void UnknownType_ThrowsOrIsSkipped_AsTheReaderIsSet()
        {
            IOptionKey root = NewKey();
            root["Kept"] = 7;
            root.CreateSubKey("Lost")["Gone"] = 1;
            string stXml = Write(XmlWriterGuid, (IArchivable)root);
            // The sub-key's type is made unknown; the root keeps its own type.
            int nSecond = stXml.IndexOf(OptionKeyGuid.ToString("B"), stXml.IndexOf(OptionKeyGuid.ToString("B")) + 1);
            string stUnknown = "{00000105-0000-0000-0000-00000000A001}";
            // The replacement has the same length as the braced GUID, so the rest of the document
            // stays in place.
            string stBroken = stXml.Substring(0, nSecond) + stUnknown + stXml.Substring(nSecond + stUnknown.Length);

            // By default a missing type throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Reader(XmlReaderGuid, stBroken.Replace("A001", "A002")).Load());

            IArchiveReader lenient = Reader(XmlReaderGuid, stBroken);
            // With ThrowIfTypeIsMissing off, the sub-key is still listed by name, but opening it
            // gives null.
            lenient.ThrowIfTypeIsMissing = false;
            IOptionKey loaded = (IOptionKey)lenient.Load();
            Assert.Equal(7, loaded["Kept"]);
            Assert.Equal(new[] { "Lost" }, loaded.SubKeyNames);
            Assert.Null(loaded.OpenSubKey("Lost"));
        }

        [Fact]
        public void UnsupportedValues_AreRefusedWithTheirMessages()
        {
            IOptionKey root = NewKey();
            // Each unsupported value stops the write, so it is deleted before the next value can
            // be tried.
            root["Matrix"] = new int[2, 2];
            MultiDimensionalArraysNotSupportedException multi = Assert.Throws<MultiDimensionalArraysNotSupportedException>(() => Write(XmlWriterGuid, (IArchivable)root));
            Assert.Equal("Multi-dimensional arrays cannot be written to an archive.", multi.Message);

            root.DeleteValue("Matrix");
            // A one-dimensional array whose lower bound is 1.
            root["FromOne"] = Array.CreateInstance(typeof(int), new[] { 2 }, new[] { 1 });
            Assert.Throws<NonZeroLowerBoundNotSupportedException>(() => Write(XmlWriterGuid, (IArchivable)root));

            root.DeleteValue("FromOne");
            root["Plain"] = new NotArchivable();
            ObjectNotSerializableException e = Assert.Throws<ObjectNotSerializableException>(() => Write(XmlWriterGuid, (IArchivable)root));
            Assert.Equal(typeof(NotArchivable), e.Type);
            Assert.Equal("Objects of type '" + typeof(NotArchivable).AssemblyQualifiedName + "' cannot be written to an archive.", e.Message);
        }
    }
}
