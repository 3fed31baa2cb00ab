/*
 * Checks that a property added under a function block comes with a Get and a Set accessor and
 * keeps its declaration through a reopen. It also checks that Add Object offers properties and
 * accessors only under fitting parents. Tests build POUs with AddPou, add properties with Add and
 * a factory identifier, then look at children by name and at the entries Add Object lists.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 134 PropertyObject: properties with their Get and Set accessors under function blocks,
    // programs and interfaces, added by Add Object through the property and accessor factories.
    public class Part134_PropertyObject : IDisposable
    {
        /// <summary>
        /// Factory identifiers given to Add; properties under an interface go through their own
        /// factory rather than the one used under POUs.
        /// </summary>
        static readonly Guid PropertyFactory = new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}");
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid InterfacePropertyFactory = new Guid("{6f3f0bf8-38de-4ed8-81f4-7129e604770d}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>
        /// Returns the identifier of the new property. For "P1" the declaration passed is "PROPERTY
        /// P1 : INT", the text the first test reads back from the property's interface.
        /// </summary>
        Guid AddProperty(Guid pou, string stName)
        {
            // the batch arguments of the property wizard: name slot, declaration, language
            return _p.Add(PropertyFactory, pou, stName, Guid.Empty.ToString(), "PROPERTY " + stName + " : INT", LanguageObjectProject.StFactory.ToString());
        }

        [Fact]
        public void PropertyOfAFunctionBlockKeepsGetSetAndDeclarationsAfterReopening()
        {
            Guid fb = _p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid property = AddProperty(fb, "P1");

            // The checks below run on the objects as found after Reopen, so they cover what the
            // project keeps, not only what Add built.
            _p.Reopen();

            Assert.Equal(new[] { "P1" }, _p.Children(fb));
            // Neither accessor was asked for: the property factory adds both, named and ordered
            // Get then Set.
            Assert.Equal(new[] { "Get", "Set" }, _p.Children(property));
            Assert.Equal("PROPERTY P1 : INT", ((ITextVarDeclObject)((IPropertyObject)_p.Read(property).Object).Interface).TextDocument.Text);
            IPropertyAccessorObject get = (IPropertyAccessorObject)_p.Read(_p.Child(property, "Get")).Object;
            IPropertyAccessorObject set = (IPropertyAccessorObject)_p.Read(_p.Child(property, "Set")).Object;
            Assert.True(get.IsGetAccessor);
            // Both accessors share one type; only IsGetAccessor tells them apart.
            Assert.False(set.IsGetAccessor);
            // the factory writes "VAR\r\nEND_VAR\r\n"; the text document keeps its lines with \n
            Assert.Equal("VAR\nEND_VAR\n", ((ITextVarDeclObject)get.Interface).TextDocument.Text);
            // The Set accessor is implemented in ST, the language passed by AddProperty.
            Assert.IsAssignableFrom<ISTImplementationObject>(set.Implementation);
        }

        [Fact]
        public void AddObjectOffersPropertyUnderFunctionBlocksProgramsAndInterfacesNotUnderTheApplication()
        {
            Guid fb = _p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid program = _p.AddPou("PRG", "PROGRAM PRG\nVAR\nEND_VAR\n");
            // The interface is added directly under the application with an empty name slot, as
            // properties are.
            Guid itf = _p.Add(InterfaceFactory, _p.Application, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1\n");

            Assert.Contains("Property...", _p.AddObjectEntries(fb));
            Assert.Contains("Property...", _p.AddObjectEntries(program));
            Assert.Contains("Property...", _p.AddObjectEntries(itf));
            Assert.DoesNotContain("Property...", _p.AddObjectEntries(_p.Application));
        }

        [Fact]
        public void AnAccessorIsOfferedOnlyWhereThePropertyLacksIt()
        {
            Guid property = AddProperty(_p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n"), "P1");
            // With Get removed only Set is left, so Add Object must offer the missing Get and not
            // the Set that is there.
            SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, _p.Child(property, "Get"));

            string[] entries = _p.AddObjectEntries(property);
            Assert.Contains("Get accessor...", entries);
            Assert.DoesNotContain("Set accessor...", entries);
        }

        /// <summary>A property holding Get and Set, of a function block and of an interface, is offered no
        /// further accessor (both were offered again).</summary>
        [Fact]
        public void APropertyWithGetAndSetIsOfferedNoFurtherAccessor()
        {
            Guid property = AddProperty(_p.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n"), "P1");
            Guid itf = _p.Add(InterfaceFactory, _p.Application, "ITF1", Guid.Empty.ToString(), "INTERFACE ITF1\n");
            // The interface property comes from its own factory and must still get both accessors.
            Guid itfProperty = _p.Add(InterfacePropertyFactory, itf, "P2", Guid.Empty.ToString(), "PROPERTY P2 : INT");

            Assert.Equal(new[] { "Get", "Set" }, _p.Children(itfProperty));
            // Matching on the "accessor..." ending covers both the Get and the Set entry in one
            // check.
            foreach (Guid guid in new[] { property, itfProperty })
                Assert.DoesNotContain(_p.AddObjectEntries(guid), s => s.EndsWith("accessor..."));
        }
    }
}
