/*
 * Tests of the subrange value made by the generic value factory. Each test starts the platform and
 * gets the factory from the component manager. It then fills a subrange template with a base type
 * and bounds, and has the factory create a value from that template. The value's Validate returns
 * whether a text is accepted and puts the reason for a refusal in its out message. The last test
 * writes a template to a binary archive and reads it back before using it.
 */
using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 006, the generic values that 117's SFC attributes create through the factory's TypeGuid: a subrange
    /// value checks the text against its bounds.
    /// </summary>
    public class Part006_GenericValue
    {
        private static readonly Guid GenericValueFactory = new Guid("{B9E19460-423E-4fc7-A67B-0463B777A9A6}");

        [Fact]
        public void SubrangeZeroToTenAcceptsFiveAndRefusesElevenAsOutOfRange()
        {
            // The platform must be started before the component manager can create the factory.
            Platform.Start();
            IGenericValueFactory factory = (IGenericValueFactory)ComponentManager.Singleton.CreateInstance(GenericValueFactory);
            // The template is created for the interface type and configured before Create, which
            // builds the value from the template's base type and bounds.
            ISubrangeValueTemplate template = (ISubrangeValueTemplate)factory.CreateTemplate(typeof(ISubrangeValueTemplate));
            template.BaseType = "INT";
            template.LowerBound = 0;
            template.UpperBound = 10;
            ISubrangeValue value = factory.Create(template);

            string stMessage;
            Assert.True(value.Validate("5", out stMessage));
            Assert.False(value.Validate("11", out stMessage));
            // A number that reads correctly but falls outside 0 to 10 gets the range message; a
            // text that is no number gets the whole-number message below.
            Assert.Equal("The value is out of the range.", stMessage);
            Assert.False(value.Validate("x", out stMessage));
            Assert.Equal("The value must be a whole number.", stMessage);
        }

        [Fact]
        public void SubrangeRefusesANumberBeyondTheLargestInteger()
        {
            Platform.Start();
            IGenericValueFactory factory = (IGenericValueFactory)ComponentManager.Singleton.CreateInstance(GenericValueFactory);
            ISubrangeValueTemplate template = (ISubrangeValueTemplate)factory.CreateTemplate(typeof(ISubrangeValueTemplate));
            template.BaseType = "LINT";
            template.LowerBound = -10;
            template.UpperBound = 10;
            ISubrangeValue value = factory.Create(template);

            string stMessage;
            // The largest unsigned 64-bit value must be refused rather than read as -1, which
            // would lie inside -10 to 10.
            Assert.False(value.Validate("18446744073709551615", out stMessage));   // 2^64 - 1, not -1
            Assert.Equal("The value is out of the range.", stMessage);
            // One beyond that does not fit in 64 bits, and it must be refused with the range
            // message rather than wrap to 0.
            Assert.False(value.Validate("18446744073709551616", out stMessage));   // 2^64, too large to read, not 0
            Assert.Equal("The value is out of the range.", stMessage);
        }

        [Fact]
        public void SubrangeTemplateSavedAndReadBackKeepsItsBaseTypeAndBounds()
        {
            Platform.Start();
            IGenericValueFactory factory = (IGenericValueFactory)ComponentManager.Singleton.CreateInstance(GenericValueFactory);
            ISubrangeValueTemplate template = (ISubrangeValueTemplate)factory.CreateTemplate(typeof(ISubrangeValueTemplate));
            template.BaseType = "INT";
            template.LowerBound = -5;
            template.UpperBound = 20;
            MemoryStream ms = new MemoryStream();
            BinaryArchiveWriter writer = new BinaryArchiveWriter();
            writer.Initialize(ms, Encoding.UTF8);
            writer.Save((IArchivable)template);
            BinaryArchiveReader reader = new BinaryArchiveReader();
            // The reader gets a new stream over a copy of the written bytes, so it reads from the
            // start and not from the writer's end position.
            reader.Initialize(new MemoryStream(ms.ToArray()));
            ISubrangeValueTemplate loaded = (ISubrangeValueTemplate)reader.Load();

            Assert.Equal("INT", loaded.BaseType);
            Assert.Equal(-5, loaded.LowerBound);
            Assert.Equal(20, loaded.UpperBound);
            string stMessage;
            // -3 lies within the loaded bounds -5 to 20, so a value made from the loaded template
            // accepts it.
            Assert.True(factory.Create(loaded).Validate("-3", out stMessage));
        }
    }
}
