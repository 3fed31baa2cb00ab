using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PELTELOR.ElreVia.DeviceEditorSercos3.LORVARA;
using Xunit;

namespace Program.Tests
{
    // Part 138 DeviceEditorSercos3: the Sercos III configuration XML (LORVARA masterType).
    public class Part138_Sercos3
    {
        private static XElement WithoutNamespaceDeclarations(XElement element)
        {
            foreach (XElement e in element.DescendantsAndSelf())
                e.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            return element;
        }

        [Fact]
        public void ConfigurationXmlReadAndWrittenBackIsEqual()
        {
            string stFile = Path.Combine(Platform.BinFolder, "Data", "Sercos3", "TestSercosIIIConfig.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(masterType));
            masterType master;
            using (XmlReader reader = XmlReader.Create(stFile))
                master = (masterType)serializer.Deserialize(reader);

            Assert.Equal(topologyType.ring, master.config.topologyCheck.topology);
            Assert.Equal(2, master.slaveCollection.Count);
            Assert.Equal(actionType.compare, master.slaveCollection[0].cp2.parameterCollection[0].action);
            Assert.Equal(new byte[] { 0xFF, 0xFF }, master.slaveCollection[0].cp2.parameterCollection[0].dataMask);

            StringBuilder written = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(written))
                serializer.Serialize(writer, master);

            XElement expected = WithoutNamespaceDeclarations(XElement.Load(stFile));
            XElement actual = WithoutNamespaceDeclarations(XElement.Parse(written.ToString()));
            Assert.True(XNode.DeepEquals(expected, actual), actual.ToString());
        }
    }
}
