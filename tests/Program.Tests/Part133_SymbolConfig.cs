/*
 * Checks the symbol configuration end to end. Variables are ticked either through the object's
 * signatures or with mouse and keyboard in its editor; then code is generated, and the symbol file
 * beside the project is read as XML to compare names, access rights, type classes and sizes with
 * the offsets that the compile context gives. The constructor imports a copy of a test device
 * description with a new id and a setting that keeps the symbols inside the application, then
 * creates a primary project and adds that device by command, so tests start with one Application.
 * Tests that need the test PLC close that project and use LanguageObjectProject or EditorFrame.
 * InstallIecVarAccessLibrary has to run before code generation that needs the library; Dispose
 * removes the device, that library's repository and the folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.SymbolConfigEditor;
using PELTELOR.ElreVia.SymbolConfigObject;
using Xunit;

namespace Program.Tests
{
    // Part 133 SymbolConfigObject: the Symbol Configuration under an application; at code generation it
    // writes the symbol file <project>.<device>.<application>.xml with the variables ticked in it. Its
    // editor (part 024) lists the application's variables.
    public class Part133_SymbolConfig : IDisposable
    {
        /// <summary>
        /// The type id of the symbol configuration's object factory, passed to AddObject for every
        /// symbol configuration made here.
        /// </summary>
        public static readonly Guid SymbolConfigFactory = new Guid("{BCD53C37-9588-42a6-9D92-7D9189AC9595}");

        /// <summary>
        /// The id of the command the constructor runs to add the PLC device.
        /// </summary>
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        /// <summary>
        /// A folder for each test instance, holding the changed device description, the library
        /// repository and the projects.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "symbols_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;
        readonly Guid _application;
        /// <summary>
        /// Kept so that Dispose can remove the imported device again.
        /// </summary>
        readonly PELTELOR.ElreVia.Core.Device.IDeviceIdentification _device;

        /// <summary>A project with a PLC whose description has the symbol configuration generated within the
        /// application (not as an application of its own).</summary>
        public Part133_SymbolConfig()
        {
            // Started first, since the repository, engine and command manager below come from the
            // platform.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            XmlDocument doc = new XmlDocument();
            // The copy starts from the test PLC description in the bin folder.
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"));
            // The id set here is the one the add-device command below asks for.
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = "1000 0133";
            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            // The setting generate_as_separate_application false is appended as a section to
            // TargetSettings.
            fragment.InnerXml = "<section name='symbolconfiguration'><setting name='generate_as_separate_application' type='boolean'>false</setting></section>";
            doc.SelectSingleNode("//TargetSettings").AppendChild(fragment);
            string stFile = Path.Combine(_stFolder, "SymbolPlc.devdesc.xml");
            doc.Save(stFile);
            // The repository is a system instance looked up by its interface's full name.
            // ImportDevice returns the identification used later by RemoveDevice.
            _device = ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(stFile, null);
            // The primary project; the device is added to it next.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Objects", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0133", "1.0.0.0", "PLC");
            // Single asserts that adding the device produced exactly one object listed as
            // Application.
            _application = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "Application").Single();
        }

        public void Dispose()
        {
            // Projects opened by the tests are closed too, not only _project.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).RemoveDevice(_device, null);
            // Removes by script the repository named Part133 that InstallIecVarAccessLibrary
            // created; the second argument to remove_repository is False.
            Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part133':\n        librarymanager.remove_repository(r, False)\n");
            Directory.Delete(_stFolder, true);
        }

        /// <summary>Adds the object as Add Object does.</summary>
        public static Guid AddObject(IProject project, Guid factoryGuid, Guid parent, string stName)
        {
            // A new factory instance is made from its type id on each call.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            // Create gets no arguments. The new object goes under parent with a fresh guid at
            // position -1.
            Guid guid = SystemInstances.ObjectMgr.AddObject(project.Handle, parent, Guid.NewGuid(), factory.Create(new string[0]), stName, -1);
            // ObjectCreated comes after the add, with the handle and the new guid, as the
            // follow-up that completes the add.
            factory.ObjectCreated(project.Handle, guid);
            return guid;
        }

        /// <summary>A GVL under the application with two variables.</summary>
        public static Guid AddGvl(IProject project, Guid application)
        {
            // Named GVL, so signatures and the symbol file refer to it by that name.
            Guid gvl = AddObject(project, Part109_GVLObject.GvlFactory, application, "GVL");
            // Declares g_nSpeed : INT and g_bRunning : BOOL; the tests tick only g_nSpeed.
            Part109_GVLObject.SetText(project, gvl, "VAR_GLOBAL\r\n\tg_nSpeed : INT;\r\n\tg_bRunning : BOOL;\r\nEND_VAR");
            return gvl;
        }

        [Fact]
        public void AGvlVariableTickedReadWriteIsInTheSymbolFileAfterGenerateCode()
        {
            // The library has to be there before generation, or it fails as in
            // WithoutTheIecVarAccessLibrary....
            InstallIecVarAccessLibrary();
            Guid gvl = AddGvl(_project, _application);
            Guid symbols = AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            // Taken for modification, so the ticks below stay in this object until SetObject
            // stores it.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, symbols);
            ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
            // A signature for the GVL, made with an empty second argument and the GVL's guid. Only
            // variables added to it, and only signatures in SelectedSignatures, are ticked.
            ISymbolConfigSignature signature = config.CreateSignature("GVL", string.Empty, gvl);
            // Ticks g_nSpeed with ReadWrite given for both access arguments and the kind Action.
            signature.Variables.Add(signature.CreateVariable("g_nSpeed", "INT", SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
            config.SelectedSignatures.Add(signature);
            // Stores the modified object back in the object manager before code is generated.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // GenerateCode with false, false has to succeed before the symbol file is read.
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_application, false, false));

            // The file name joins the project, device and application names with dots: Objects,
            // PLC and Application give Objects.PLC.Application.xml beside the project file.
            string stFile = Path.Combine(Path.GetDirectoryName(_project.Path), "Objects.PLC.Application.xml");
            // Every element that has a name attribute, so variables can be looked up by name.
            XElement[] nodes = XDocument.Load(stFile).Descendants().Where(e => e.Attribute("name") != null).ToArray();
            XElement speed = nodes.Single(e => (string)e.Attribute("name") == "g_nSpeed");
            Assert.Equal("ReadWrite", (string)speed.Attribute("access"));
            // g_bRunning was not ticked, so it has no entry.
            Assert.DoesNotContain(nodes, e => (string)e.Attribute("name") == "g_bRunning");
        }

        /// <summary>Each type's class is written under the first name that the type classes declare for it (the
        /// aliases of a class gave TYPECLASS_BOOL, DT_DINT, TC_REAL, cString).</summary>
        [Fact]
        public void TheSymbolFileNamesTheTypeClassesByTheirFirstNames()
        {
            // The library comes first, as for every generation that should succeed.
            InstallIecVarAccessLibrary();
            // One global per type is declared and ticked, in this order.
            string[] types = { "BOOL", "INT", "DINT", "REAL", "STRING" };
            Guid gvl = AddObject(_project, Part109_GVLObject.GvlFactory, _application, "GVL");
            // Builds vBOOL : BOOL; through vSTRING : STRING; into one VAR_GLOBAL block.
            Part109_GVLObject.SetText(_project, gvl, "VAR_GLOBAL\r\n" + string.Concat(types.Select(t => "\tv" + t + " : " + t + ";\r\n")) + "END_VAR");
            Guid symbols = AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, symbols);
            ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
            ISymbolConfigSignature signature = config.CreateSignature("GVL", string.Empty, gvl);
            foreach (string stType in types)
                signature.Variables.Add(signature.CreateVariable("v" + stType, stType, SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
            config.SelectedSignatures.Add(signature);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_application, false, false));

            // Type entries are the elements that carry a typeclass attribute.
            XElement[] nodes = XDocument.Load(Path.Combine(Path.GetDirectoryName(_project.Path), "Objects.PLC.Application.xml")).Descendants().Where(e => e.Attribute("typeclass") != null).ToArray();
            // For each type the first entry whose iecname starts with its name is taken, so an
            // iecname that goes on past the type name still matches; the typeclass values must be
            // Bool, Int, DInt, Real and String, in the order of types.
            Assert.Equal(new[] { "Bool", "Int", "DInt", "Real", "String" },
                types.Select(t => (string)nodes.First(e => ((string)e.Attribute("iecname")).StartsWith(t)).Attribute("typeclass")));
        }

        /// <summary>A structure that EXTENDS another, ticked: its type in the symbol file has the size of its base's and its own members (it had 0).</summary>
        [Fact]
        public void AnExtendedStructureHasTheSizeOfItsMembersAndItsBasesInTheSymbolFile()
        {
            // Installed into the folder before _project is closed, and is still found by the
            // language object project.
            InstallIecVarAccessLibrary();
            // Closed, so the language object project below is the only project open.
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The type id passed to p.Add for each data type declared in this class.
                Guid dut = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
                p.Add(dut, p.Application, "ST_Base", "TYPE ST_Base :\nSTRUCT\n\ta : INT;\nEND_STRUCT\nEND_TYPE\n");
                // ST_Ext adds b : DINT to ST_Base's a : INT.
                p.Add(dut, p.Application, "ST_Ext", "TYPE ST_Ext EXTENDS ST_Base :\nSTRUCT\n\tb : DINT;\nEND_STRUCT\nEND_TYPE\n");
                // PLC_PRG declares e : ST_Ext, the variable that gets ticked.
                Guid prg = p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\te : ST_Ext;\nEND_VAR\n");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, AddObject(p.Project, SymbolConfigFactory, p.Application, "Symbols"));
                ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
                ISymbolConfigSignature signature = config.CreateSignature("PLC_PRG", string.Empty, prg);
                // Ticking e is what puts ST_Ext's type entry into the symbol file.
                signature.Variables.Add(signature.CreateVariable("e", "ST_Ext", SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
                config.SelectedSignatures.Add(signature);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(p.Application, false, false));

                // Single asserts exactly one type entry named ST_Ext.
                XElement type = XDocument.Load(Path.Combine(Path.GetDirectoryName(p.Project.Path), "Objects.PLC.Application.xml")).Descendants().Single(e => (string)e.Attribute("iecname") == "ST_Ext");
                // a (INT) at 0, b (DINT) at 4, as the data area holds them.
                Assert.Equal("8", (string)type.Attribute("size"));
            }
        }

        /// <summary>Ticks the variables of PLC_PRG (declared "name : type") of a project with the data types and generates the
        /// code: the symbol file's types by their names.</summary>
        XElement[] SymbolFileTypes(LanguageObjectProject p, string[] types, string[] variables)
        {
            // The same type id used for every data type that the helper adds.
            Guid dut = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
            foreach (string stType in types)
                p.Add(dut, p.Application, stType.Substring(5, stType.IndexOf(' ', 5) - 5), stType);
            // Each "name : type" is written as a line of PLC_PRG's VAR block with a semicolon
            // after it.
            Guid prg = p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n" + string.Concat(variables.Select(v => "\t" + v + ";\n")) + "END_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, AddObject(p.Project, SymbolConfigFactory, p.Application, "Symbols"));
            ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
            ISymbolConfigSignature signature = config.CreateSignature("PLC_PRG", string.Empty, prg);
            // Split on " : " gives name and type: "b1 : ST_B" becomes b1 and ST_B, each ticked
            // with ReadWrite and the kind Action.
            foreach (string[] variable in variables.Select(v => v.Split(new[] { " : " }, StringSplitOptions.None)))
                signature.Variables.Add(signature.CreateVariable(variable[0], variable[1], SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
            config.SelectedSignatures.Add(signature);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // The helper asserts that generation succeeds, so callers only read the result.
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(p.Application, false, false));
            // Returns the type entries: elements with an iecname whose local name starts with
            // Type, such as TypeSimple, TypeArray and TypeUserDef.
            return XDocument.Load(Path.Combine(Path.GetDirectoryName(p.Project.Path), "Objects.PLC.Application.xml")).Descendants().Where(e => e.Attribute("iecname") != null && e.Name.LocalName.StartsWith("Type")).ToArray();
        }

        /// <summary>An alias of an enumeration, of an alias and of a structure is written as the type it finally names (each
        /// was an empty structure of one nameless member; an alias of a structure is that structure, not a type of its own),
        /// and the editor offers the members of the alias of a structure.</summary>
        [Fact]
        public void AnAliasOfAUserDefinedTypeIsWrittenAsTheTypeItFinallyNames()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The enumeration aliases go through one and two levels, the DINT alias through
                // one, and the structure alias T_Pt names ST_Point directly.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE E_Color :\n(Red, Green);\nEND_TYPE\n", "TYPE T_Col : E_Color; END_TYPE\n", "TYPE T_Col2 : T_Col; END_TYPE\n",
                    "TYPE T_Count : DINT; END_TYPE\n", "TYPE T_Cnt2 : T_Count; END_TYPE\n", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\n\ty : INT;\nEND_STRUCT\nEND_TYPE\n", "TYPE T_Pt : ST_Point; END_TYPE\n" },
                    new[] { "tc : T_Col", "tc2 : T_Col2", "cn2 : T_Cnt2", "tp : T_Pt", "pt : ST_Point" });

                // written formats a type entry as its element name, typeclass, size and the
                // iecnames of its child elements. ST_Point gives "TypeUserDef Userdef 4 x y": two
                // INT members of 2 bytes each.
                Func<string, string> written = stName => { XElement type = types.Single(e => (string)e.Attribute("iecname") == stName);
                    return type.Name.LocalName + " " + type.Attribute("typeclass").Value + " " + type.Attribute("size").Value + string.Concat(type.Elements().Select(e => " " + e.Attribute("iecname").Value)); };
                // T_Col and T_Col2 are written like the enumeration's INT of 2 bytes, and T_Cnt2
                // like DINT, 4 bytes.
                Assert.Equal(new[] { "TypeSimple Int 2", "TypeSimple Int 2", "TypeSimple DInt 4", "TypeUserDef Userdef 4 x y" }, new[] { "T_Col", "T_Col2", "T_Cnt2", "ST_Point" }.Select(written));
                // T_Pt gets no type entry of its own; tp uses ST_Point's.
                Assert.DoesNotContain(types, e => (string)e.Attribute("iecname") == "T_Pt");

                // The editor offers the members of tp : T_Pt as it does those of pt : ST_Point ("..." in the Members column).
                MainFrame frame = new MainFrame();
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                // Opens the editor for the single object listed as Symbols, with Guid.Empty and
                // null as the last two arguments.
                IEditorView view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(p.Project.Handle, SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, "Symbols").Single()), Guid.Empty, null);
                try
                {
                    // Lets the editor fill its tree before it is read.
                    EditorFrame.Pump();
                    // The tree is read through the editor's private _treeTableView field, starting
                    // below the model's sentinel, and PLC_PRG's node is found by its Name field.
                    ITreeTableNode prg = Nodes(Field<TreeTableView>(view, "_treeTableView").Model.Sentinel).Single(n => Name(n) == "PLC_PRG");
                    // Rows whose value in column 5 is the node itself are the ones that offer
                    // members. Both pt and tp must be among them; the names are sorted before
                    // comparing.
                    Assert.Equal(new[] { "pt", "tp" }, Nodes(prg).Where(n => n.GetValue(5) == n).Select(Name).OrderBy(s => s));
                }
                finally
                {
                    frame.CloseView(view);
                    SystemInstances.Engine.Frame = null;
                    frame.Dispose();
                }
            }
        }

        /// <summary>Each variable of a structure has the layout whose size the symbol file gives, wherever it lies (a member was
        /// aligned at its place in the data area, a structure of an alias member counted that one unaligned).</summary>
        [Fact]
        public void EachVariableOfAStructureTakesTheSizeThatTheSymbolFileGivesIt()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // ST_B mixes BYTE, STRING(10) and DINT; ST_C holds a BYTE and an alias of DINT.
                // Two of each are declared in a row so the distances between them can be measured.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE ST_B :\nSTRUCT\n\tb : BYTE;\n\ts : STRING(10);\n\td : DINT;\nEND_STRUCT\nEND_TYPE\n",
                    "TYPE T_Count : DINT; END_TYPE\n", "TYPE ST_C :\nSTRUCT\n\tb : BYTE;\n\tcnt : T_Count;\nEND_STRUCT\nEND_TYPE\n" },
                    new[] { "z : INT", "b1 : ST_B", "b2 : ST_B", "c1 : ST_C", "c2 : ST_C", "z2 : INT" });

                // The compiled signature of PLC_PRG; All gives every variable with its place in
                // the data area.
                IVariable[] variables = SystemInstances.LanguageModelMgr.GetCompileContext(p.Application).GetSignature("PLC_PRG").All;
                // offset finds a variable by its name as declared and returns its offset in the
                // data area.
                Func<string, int> offset = stName => variables.Single(v => v.OrgName == stName).DataLocation.Offset;
                // b at 0, s at 8, d at 20; b at 0, cnt at 4.
                Assert.Equal(new[] { "24", "8" }, new[] { "ST_B", "ST_C" }.Select(t => (string)types.Single(e => (string)e.Attribute("iecname") == t).Attribute("size")));
                // Each variable lies exactly its type's size after the one before: b1 to b2 is 24,
                // b2 to c1 is 24, c1 to c2 is 8, c2 to z2 is 8.
                Assert.Equal(new[] { 24, 24, 8, 8 }, new[] { offset("b2") - offset("b1"), offset("c1") - offset("b2"), offset("c2") - offset("c1"), offset("z2") - offset("c2") });
            }
        }

        /// <summary>A subrange variable, an array of a subrange and a structure's subrange member are written as their base type
        /// (the code generation failed with "Invalid type class"), as an alias of a subrange is.</summary>
        [Fact]
        public void ASubrangeVariableIsWrittenAsItsBaseType()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // Subranges appear three ways: as a plain variable, as an array's element and as a
                // structure member.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE ST_S :\nSTRUCT\n\tm : INT(0..10);\nEND_STRUCT\nEND_TYPE\n" },
                    new[] { "nSub : INT(0..100)", "aSub : ARRAY[0..2] OF INT(0..10)", "st : ST_S" });
                // INT(0..100) becomes INT of 2 bytes, the array of three INT(0..10) becomes 6
                // bytes, and ST_S with its one subrange member 2 bytes.
                Assert.Equal(new[] { "TypeSimple Int 2", "TypeArray Array 6", "TypeUserDef Userdef 2" }, new[] { "INT", "ARRAY [0..2] OF INT", "ST_S" }
                    .Select(t => types.Single(e => (string)e.Attribute("iecname") == t)).Select(e => e.Name.LocalName + " " + e.Attribute("typeclass").Value + " " + e.Attribute("size").Value));
            }
        }

        /// <summary>A structure's BIT members are written as the BOOL each holds, the structure with the size it takes online
        /// (they were left out, the structure written with the size of its other member).</summary>
        [Fact]
        public void BitMembersOfAStructureAreInTheSymbolFile()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // Two BIT members and a BYTE, with a BYTE before and after the structure.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE ST_Bits :\nSTRUCT\n\tb0 : BIT;\n\tb1 : BIT;\n\tn : BYTE;\nEND_STRUCT\nEND_TYPE\n" },
                    new[] { "z : BYTE", "sb : ST_Bits", "zEnd : BYTE" });
                // All is taken in declaration order, so variables[1] is sb and variables[2] is
                // zEnd.
                IVariable[] variables = SystemInstances.LanguageModelMgr.GetCompileContext(p.Application).GetSignature("PLC_PRG").All;

                XElement bits = types.Single(e => (string)e.Attribute("iecname") == "ST_Bits");
                // The type's size and the distance from sb to zEnd must both be 3.
                Assert.Equal(new[] { "3", "3" }, new[] { (string)bits.Attribute("size"), (variables[2].DataLocation.Offset - variables[1].DataLocation.Offset).ToString() });
                // Each member's type attribute is matched to the type entry with that name
                // attribute, whose typeclass is read: b0 and b1 Bool, n Byte.
                Assert.Equal(new[] { "b0 Bool", "b1 Bool", "n Byte" }, bits.Elements().Select(m => m.Attribute("iecname").Value + " "
                    + types.Single(t => (string)t.Attribute("name") == (string)m.Attribute("type")).Attribute("typeclass").Value));
            }
        }

        /// <summary>Each instance of a function block has one layout, whose size the symbol file gives the block's type and an
        /// array of it (it gave 0, and the instances' members were aligned at their places in the data area).</summary>
        [Fact]
        public void EachInstanceOfAFunctionBlockTakesTheSizeThatTheSymbolFileGivesItsType()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The block's five variables span mixed alignments: BOOL, INT, DINT, STRING(12)
                // and REAL.
                p.AddPou("FB_Count", "FUNCTION_BLOCK FB_Count\nVAR\n\tbEnable : BOOL;\n\tnStep : INT;\n\tnCount : DINT;\n\tsName : STRING(12);\n\trRate : REAL;\nEND_VAR\n");
                // No data types are passed; the block itself is the type that gets ticked, alone,
                // twice, and as an array, between BYTEs.
                XElement[] types = SymbolFileTypes(p, new string[0], new[] { "z : BYTE", "fb1 : FB_Count", "y : BYTE", "fb2 : FB_Count", "afb : ARRAY[1..2] OF FB_Count", "z2 : BYTE" });

                IVariable[] variables = SystemInstances.LanguageModelMgr.GetCompileContext(p.Application).GetSignature("PLC_PRG").All;
                Func<string, int> offset = stName => variables.Single(v => v.OrgName == stName).DataLocation.Offset;
                // bEnable at 0, nStep at 2, nCount at 4, sName at 8, rRate at 24.
                Assert.Equal(new[] { "28", "56" }, new[] { "FB_Count", "ARRAY [1..2] OF FB_Count" }.Select(t => (string)types.Single(e => (string)e.Attribute("iecname") == t).Attribute("size")));
                // Distances follow those sizes: fb1 to y is 28, fb2 to afb is 28, afb to z2 is 56.
                Assert.Equal(new[] { 28, 28, 56 }, new[] { offset("y") - offset("fb1"), offset("afb") - offset("fb2"), offset("z2") - offset("afb") });
            }
        }

        /// <summary>A structure with a function block member, and one with arrays of an alias and of an enumeration, takes in each
        /// variable the size that the symbol file gives it (the block member counted 0; the arrays' elements were aligned each, the arrays not).</summary>
        [Fact]
        public void AStructureWithABlockMemberOrArraysOfAnAliasTakesTheSizeThatTheSymbolFileGivesIt()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The same FB_Count of 28 bytes, used as a member of ST_F.
                p.AddPou("FB_Count", "FUNCTION_BLOCK FB_Count\nVAR\n\tbEnable : BOOL;\n\tnStep : INT;\n\tnCount : DINT;\n\tsName : STRING(12);\n\trRate : REAL;\nEND_VAR\n");
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE ST_F :\nSTRUCT\n\ta : INT;\n\tf : FB_Count;\n\tz : INT;\nEND_STRUCT\nEND_TYPE\n", "TYPE T_Count : DINT; END_TYPE\n",
                    "TYPE E_Color :\n(Red, Green);\nEND_TYPE\n", "TYPE ST_A :\nSTRUCT\n\tb : BYTE;\n\ta : ARRAY[0..1] OF T_Count;\n\tc : BYTE;\n\te : ARRAY[0..1] OF E_Color;\nEND_STRUCT\nEND_TYPE\n" },
                    new[] { "s1 : ST_F", "s2 : ST_F", "x1 : ST_A", "x2 : ST_A", "z2 : BYTE" });

                IVariable[] variables = SystemInstances.LanguageModelMgr.GetCompileContext(p.Application).GetSignature("PLC_PRG").All;
                Func<string, int> offset = stName => variables.Single(v => v.OrgName == stName).DataLocation.Offset;
                // a at 0, f at 2 (28 bytes), z at 30; b at 0, a at 4, c at 12, e at 14.
                Assert.Equal(new[] { "32", "18", "8" }, new[] { "ST_F", "ST_A", "ARRAY [0..1] OF T_Count" }.Select(t => (string)types.Single(e => (string)e.Attribute("iecname") == t).Attribute("size")));
                // Instances lie apart by those sizes: s1 to s2 is 32, s2 to x1 is 32, x1 to x2 is
                // 18, x2 to z2 is 18.
                Assert.Equal(new[] { 32, 32, 18, 18 }, new[] { offset("s2") - offset("s1"), offset("x1") - offset("s2"), offset("x2") - offset("x1"), offset("z2") - offset("x2") });
            }
        }

        /// <summary>A function block that EXTENDS another is written with the base's variables first, as an instance holds them
        /// (the symbol file listed its own variables alone, within the size that counts the base's too).</summary>
        [Fact]
        public void AnExtendedFunctionBlockIsWrittenWithTheBasesVariables()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // The base block's variables are a BOOL at 0 and an INT at 2.
                p.AddPou("FB_Base", "FUNCTION_BLOCK FB_Base\nVAR\n\tbOn : BOOL;\n\tnBase : INT;\nEND_VAR\n");
                // FB_Motor adds a BYTE and an LREAL to what it inherits.
                p.AddPou("FB_Motor", "FUNCTION_BLOCK FB_Motor EXTENDS FB_Base\nVAR\n\tb2 : BYTE;\n\trSpeed : LREAL;\nEND_VAR\n");
                // Ticking an array of FB_Motor puts FB_Motor's type entry into the file, and
                // Single picks it out.
                XElement motor = SymbolFileTypes(p, new string[0], new[] { "am : ARRAY[1..2] OF FB_Motor" }).Single(e => (string)e.Attribute("iecname") == "FB_Motor");
                // bOn at 0, nBase at 2, b2 at 4, and rSpeed aligned to 8 takes 8 bytes: 16. The
                // base's members are listed first.
                Assert.Equal("16 bOn nBase b2 rSpeed", motor.Attribute("size").Value + string.Concat(motor.Elements().Select(e => " " + e.Attribute("iecname").Value)));
            }
        }

        /// <summary>A variable of an alias of an array, and a structure's member of one, are written as that array (they were left
        /// out with "Object reference not set to an instance of an object", the structure without its member); an alias of an
        /// array of structures with the size of its elements (it had the size 0).</summary>
        [Fact]
        public void AnAliasOfAnArrayIsWrittenAsThatArray()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // T_Arr is an array alias used both as a variable and as ST_T's member; T_AS is an
                // alias of an array of ST_T.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE T_Arr : ARRAY[0..2] OF WORD; END_TYPE\n", "TYPE ST_T :\nSTRUCT\n\tb : BYTE;\n\tta : T_Arr;\nEND_STRUCT\nEND_TYPE\n",
                    "TYPE T_AS : ARRAY[0..1] OF ST_T; END_TYPE\n" }, new[] { "tas : T_AS", "ta : T_Arr", "st : ST_T" });
                // Every element of the file, to look up variable entries by their name attribute.
                XElement[] nodes = XDocument.Load(Path.Combine(Path.GetDirectoryName(p.Project.Path), "Objects.PLC.Application.xml")).Descendants().ToArray();
                // typeOf goes from a variable's entry through its type attribute to the type entry
                // whose name attribute matches.
                Func<string, XElement> typeOf = stName => types.Single(t => (string)t.Attribute("name") == (string)nodes.Single(e => (string)e.Attribute("name") == stName).Attribute("type"));
                // ta's type is what T_Arr is written as; ST_T's entry is found by its iecname.
                XElement array = typeOf("ta"), st = types.Single(e => (string)e.Attribute("iecname") == "ST_T");
                // ta is written as the array itself: three WORDs, 6 bytes.
                Assert.Equal("TypeArray ARRAY [0..2] OF WORD 6", array.Name.LocalName + " " + array.Attribute("iecname").Value + " " + array.Attribute("size").Value);
                // ST_T has b at 0 and ta at 2 for 6 bytes, which is 8; the array of two ST_T is
                // 16.
                Assert.Equal("ARRAY [0..1] OF ST_T 16 8", typeOf("tas").Attribute("iecname").Value + " " + typeOf("tas").Attribute("size").Value + " " + st.Attribute("size").Value);
                // ST_T's members include ta, in declaration order.
                Assert.Equal(new[] { "b", "ta" }, st.Elements().Select(e => e.Attribute("iecname").Value));
            }
        }

        /// <summary>An array of an elementary type (one of two dimensions, an array of arrays) is aligned as its element, in a structure as
        /// in a program, and its elements are written and read beside their neighbours (it was aligned by its whole size, up to 8).</summary>
        [Fact]
        public void AnArrayOfAnElementaryTypeIsAlignedAsItsElement()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // ST_T holds a WORD array, a BYTE and a two-dimensional DWORD array. The program
                // has a WORD array, the structure and an array of arrays, each placed after a
                // BYTE.
                XElement[] types = SymbolFileTypes(p, new[] { "TYPE ST_T :\nSTRUCT\n\tb : BYTE;\n\tta : ARRAY[0..2] OF WORD;\n\tc : BYTE;\n\tmd : ARRAY[0..1, 0..1] OF DWORD;\nEND_STRUCT\nEND_TYPE\n" },
                    new[] { "z : BYTE", "aw : ARRAY[0..2] OF WORD", "st : ST_T", "z2 : BYTE", "aa : ARRAY[0..1] OF ARRAY[0..2] OF WORD", "zEnd : BYTE" });
                // Offsets from the compiled signature, as in the other layout tests.
                IVariable[] variables = SystemInstances.LanguageModelMgr.GetCompileContext(p.Application).GetSignature("PLC_PRG").All;
                Func<string, int> offset = stName => variables.Single(v => v.OrgName == stName).DataLocation.Offset;
                // b at 0, ta at 2, c at 8, md at 12.
                Assert.Equal("28", (string)types.Single(e => (string)e.Attribute("iecname") == "ST_T").Attribute("size"));
                // Distances: z to aw is 2 (a BYTE, then WORD alignment), aw to st is 6, st to z2
                // is 28, z2 to aa is 2, and aa to zEnd is 12 (two times three WORDs).
                Assert.Equal(new[] { 2, 6, 28, 2, 12 }, new[] { offset("aw") - offset("z"), offset("st") - offset("aw"), offset("z2") - offset("st"), offset("aa") - offset("z2"), offset("zEnd") - offset("aa") });

                // Logs in through part 061's helper; the gateway it returns is removed in the
                // finally.
                IGateway gateway = Part061_Breakpoints.Login(p);
                // The online application used for writing and for logging out.
                IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(p.Application);
                try
                {
                    // Reaches the ends of arrays and the members on both sides of each array, so a
                    // shifted layout changes some value.
                    string[] names = { "z", "aw[0]", "aw[2]", "st.b", "st.ta[0]", "st.ta[2]", "st.c", "st.md[1,1]", "z2", "aa[1][0]", "zEnd" };
                    // One watch per name, made from the variable reference PLC_PRG.<name>.
                    IOnlineVarRef[] watches = names.Select(v => SystemInstances.OnlineMgr.CreateWatch(SystemInstances.LanguageModelMgr.GetVarReference(p.Application, "PLC_PRG." + v))).ToArray();
                    for (int i = 0; i < watches.Length; i++)
                        watches[i].PreparedValue = names[i].StartsWith("z") || names[i] == "st.b" || names[i] == "st.c" ? (object)(byte)(i + 1) : names[i] == "st.md[1,1]" ? (object)(uint)(i + 1) : (ushort)(i + 1);
                    // All values are written in one call.
                    application.WriteVariables(watches);
                    // The values as monitoring reads them, which takes longer on a busy machine.
                    string[] expected = Enumerable.Range(1, names.Length).Select(i => i.ToString()).ToArray();
                    // A watch whose state is not Ok reads as "-", which never matches.
                    Func<string[]> values = () => watches.Select(w => w.State == VarRefState.Ok ? Convert.ToString(w.Value) : "-").ToArray();
                    // Pumps the message loop at most 50 times, stopping as soon as the values read
                    // 1 to 11.
                    for (int n = 0; n < 50 && !Enumerable.SequenceEqual(values(), expected); n++)
                        EditorFrame.Pump();
                    // The final comparison, after success or after the 50 tries.
                    Assert.Equal(expected, values());
                    // Each watch is released once it has been read.
                    foreach (IOnlineVarRef watch in watches)
                        watch.Release();
                }
                finally
                {
                    // Runs even when an assert fails, so no later test starts logged in or with
                    // the gateway still there.
                    application.Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
            }
        }

        /// <summary>The library "IecVarAccess, 3.3.1.20 (System)" that the symbol configuration's placeholder resolves
        /// to, made by the libraries script (bin/Data/Libraries/Libraries.py) into the library repository "Part133" of its own.</summary>
        void InstallIecVarAccessLibrary()
        {
            // The script engine is a system instance looked up by its interface's full name.
            PELTELOR.ElreVia.ScriptEngine.IScriptExecutor executor = ((PELTELOR.ElreVia.ScriptEngine.IScriptEngine)SystemInstances.Get(typeof(PELTELOR.ElreVia.ScriptEngine.IScriptEngine).FullName)).CreateScriptExecutor();
            // Drivers are loaded before any script object is provided or the file is run.
            executor.LoadDrivers();
            // target and name are the variables the libraries script is given: the test folder and
            // Part133.
            executor.ProvideObjectForScript("target", _stFolder);
            executor.ProvideObjectForScript("name", "Part133");
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
        }

        [Fact]
        public void SymbolsTickedWithTheIecVarAccessLibraryBuildAndTheApplicationLogsIn()
        {
            // Installed before _project is closed; the repository stays until the finally removes
            // it.
            InstallIecVarAccessLibrary();
            // The test PLC itself, whose device is the stand-in one behind the gateway.
            _project.Close();
            // The try is the using's body, so its finally removes the Part133 repository before
            // the language object project is disposed.
            using (LanguageObjectProject p = new LanguageObjectProject())
            try
            {
                Guid gvl = AddObject(p.Project, Part109_GVLObject.GvlFactory, p.Application, "GVL");
                // Two INT globals: gRW is ticked ReadWrite and gRO Read.
                Part109_GVLObject.SetText(p.Project, gvl, "VAR_GLOBAL\r\n\tgRW : INT;\r\n\tgRO : INT;\r\nEND_VAR");
                Guid symbols = AddObject(p.Project, SymbolConfigFactory, p.Application, "Symbols");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, symbols);
                ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
                ISymbolConfigSignature signature = config.CreateSignature("GVL", string.Empty, gvl);
                signature.Variables.Add(signature.CreateVariable("gRW", "INT", SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
                // Only the first access argument differs from gRW's.
                signature.Variables.Add(signature.CreateVariable("gRO", "INT", SymbolAccess.Read, SymbolAccess.ReadWrite, Operator.Action));
                config.SelectedSignatures.Add(signature);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // Login includes building, so the symbol configuration is compiled here.
                IGateway gateway = Part061_Breakpoints.Login(p);
                try
                {
                    // The build's message category is picked by its type id; its error texts
                    // become the failure message if login fails.
                    IMessageCategory build = SystemInstances.MessageStorage.Categories.First(c => TypeGuidAttribute.FromObject(c).Guid == new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}"));
                    string[] errors = SystemInstances.MessageStorage.GetMessages(build).Where(m => m.Severity == Severity.Error).Select(m => m.Text).ToArray();
                    Assert.True(SystemInstances.OnlineMgr.GetApplication(p.Application).IsLoggedIn, string.Join("\n", errors));
                    // The Test PLC builds the symbol configuration as an application of its own below the Application, which reaches its library.
                    Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(symbols).Where(m => m.Severity == Severity.Error).Select(m => m.Text));
                }
                finally
                {
                    // Logs out and removes the gateway even when an assert fails.
                    SystemInstances.OnlineMgr.GetApplication(p.Application).Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
                // The symbol file is read after logout; both variables must carry the access they
                // were ticked with.
                XElement[] nodes = XDocument.Load(Path.Combine(Path.GetDirectoryName(p.Project.Path), "Objects.PLC.Application.xml")).Descendants().Where(e => e.Attribute("name") != null).ToArray();
                Assert.Equal("ReadWrite", (string)nodes.Single(e => (string)e.Attribute("name") == "gRW").Attribute("access"));
                // Read is written as the enum's own name.
                Assert.Equal(SymbolAccess.Read.ToString(), (string)nodes.Single(e => (string)e.Attribute("name") == "gRO").Attribute("access"));
            }
            finally
            {
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part133':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        /// <summary>Variables of a structure, an enumeration, an alias type and an array of an enumeration ticked: Login showed "Invalid type class"
        /// (the compiled types had no class that 133 knows, nor their signatures' ids).</summary>
        [Fact]
        public void VariablesOfUserDefinedTypesTickedLogIn()
        {
            InstallIecVarAccessLibrary();
            _project.Close();
            using (LanguageObjectProject p = new LanguageObjectProject())
            try
            {
                // The type id passed to p.Add for the three data types.
                Guid dut = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
                p.Add(dut, p.Application, "ST_Point", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\n\ty : INT;\nEND_STRUCT\nEND_TYPE\n");
                p.Add(dut, p.Application, "E_Color", "TYPE E_Color :\n(Red, Green);\nEND_TYPE\n");
                p.Add(dut, p.Application, "T_Count", "TYPE T_Count : DINT;\nEND_TYPE\n");
                // One variable of each kind: an array of the enumeration, the structure, the
                // enumeration and the alias. n : INT is declared after them and left unticked.
                string[][] vars = { new[] { "aCol", "ARRAY [0..1] OF E_Color" }, new[] { "stPt", "ST_Point" }, new[] { "eCol", "E_Color" }, new[] { "cnt", "T_Count" } };
                Guid prg = p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n" + string.Concat(vars.Select(v => "\t" + v[0] + " : " + v[1] + ";\n")) + "\tn : INT;\nEND_VAR\n");
                Guid symbols = AddObject(p.Project, SymbolConfigFactory, p.Application, "Symbols");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, symbols);
                ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
                // The signature refers to PLC_PRG by name and guid.
                ISymbolConfigSignature signature = config.CreateSignature("PLC_PRG", string.Empty, prg);
                foreach (string[] v in vars)
                    signature.Variables.Add(signature.CreateVariable(v[0], v[1], SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
                config.SelectedSignatures.Add(signature);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                IGateway gateway = Part061_Breakpoints.Login(p);
                try
                {
                    // The symbol configuration's compiler messages explain a failed login.
                    Assert.True(SystemInstances.OnlineMgr.GetApplication(p.Application).IsLoggedIn, string.Join("\n", SystemInstances.LanguageModelMgr.GetCompilerMessages(symbols).Select(m => m.Text)));
                }
                finally
                {
                    SystemInstances.OnlineMgr.GetApplication(p.Application).Logout();
                    ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
                }
                // The name attribute of every element; null where an element has none.
                string[] names = XDocument.Load(Path.Combine(Path.GetDirectoryName(p.Project.Path), "Objects.PLC.Application.xml")).Descendants().Select(e => (string)e.Attribute("name")).ToArray();
                // Each ticked name appears among them.
                Assert.Subset(new System.Collections.Generic.HashSet<string>(names), new System.Collections.Generic.HashSet<string>(vars.Select(v => v[0])));
                // The unticked n does not.
                Assert.DoesNotContain("n", names);
            }
            finally
            {
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part133':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        [Fact]
        public void WithoutTheIecVarAccessLibraryTheCodeGenerationFailsWithTheSymbolConfigurationsError()
        {
            // No library was installed in this test, so the symbol configuration has nothing to
            // resolve.
            AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            // Generation has to fail, and its errors have to include the exact text below.
            Assert.False(SystemInstances.LanguageModelMgr.GenerateCode(_application, false, false));
            Assert.Contains("The symbol configuration needs the IecVarAccess library 3.1.3.0 or later.",
                SystemInstances.LanguageModelMgr.GetCompilerMessages(_application).Where(m => m.Severity == Severity.Error).Select(m => m.Text));
        }

        [Fact]
        public void ATickedVariableKeepsItsTypeAndKindAfterReopening()
        {
            // The GVL with g_nSpeed and g_bRunning.
            Guid gvl = AddGvl(_project, _application);
            Guid symbols = AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, symbols);
            ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
            ISymbolConfigSignature signature = config.CreateSignature("GVL", string.Empty, gvl);
            // Access Read and kind Method, both checked after save, close and reopen.
            signature.Variables.Add(signature.CreateVariable("g_nSpeed", "INT", SymbolAccess.Read, SymbolAccess.ReadWrite, Operator.Method));
            config.SelectedSignatures.Add(signature);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            string stPath = _project.Path;
            // Saved and closed, so the values below come from the file.
            _project.Save();
            _project.Close();

            // The symbol configuration keeps its guid, so the same guid finds it after reopening.
            IProject project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // Single asserts that exactly one signature and one variable came back.
            ISymbolConfigVariable variable = ((ISymbolConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, symbols).Object).SelectedSignatures.Single().Variables.Single();
            Assert.Equal("INT", variable.Type);
            Assert.Equal(Operator.Method, variable.VariableType);
            Assert.Equal(SymbolAccess.Read, variable.Access);
        }

        /// <summary>The editor's item of an input variable is of the input kind (its icon the input's).</summary>
        [Fact]
        public void AnInputVariablesItemIsOfTheInputKind()
        {
            // A SymbolVariable made directly, with no project, editor or tree.
            SymbolVariable variable = new SymbolVariable("xIn", "BOOL", SymbolAccess.Read, SymbolAccess.ReadWrite, Operator.VarInput);
            // The item is made with a null first argument and is cast to the variable item type to
            // read its kind.
            Assert.Equal(Operator.VarInput, ((VariableSymbolItem)SymbolItem.CreateVariableSymbolItem(null, variable)).VariableType);
        }

        [Fact]
        public void RenamingTheGvlRenamesItsEntryInTheSymbolConfiguration()
        {
            // A GVL whose g_nSpeed gets ticked.
            Guid gvl = AddGvl(_project, _application);
            Guid symbols = AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, symbols);
            ISymbolConfigObject config = (ISymbolConfigObject)mo.Object;
            ISymbolConfigSignature signature = config.CreateSignature("GVL", string.Empty, gvl);
            signature.Variables.Add(signature.CreateVariable("g_nSpeed", "INT", SymbolAccess.ReadWrite, SymbolAccess.ReadWrite, Operator.Action));
            config.SelectedSignatures.Add(signature);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // Only the GVL is renamed; the symbol configuration is not touched directly.
            SystemInstances.ObjectMgr.RenameObject(_project.Handle, gvl, "Globals");

            // Read back as stored after the rename.
            ISymbolConfigSignature renamed = ((ISymbolConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, symbols).Object).SelectedSignatures.Single();
            // The signature takes the new name and keeps its ticked variable.
            Assert.Equal("Globals", renamed.Name);
            Assert.Equal("g_nSpeed", renamed.Variables.Single().Name);
        }

        [Fact]
        public void AddObjectOffersOneSymbolConfigurationUnderTheApplication()
        {
            // Before any exists, the symbol configuration is among the entries offered for the
            // application.
            Assert.Contains("Symbol Configuration...", AddObjectEntries());

            // One symbol configuration under the application.
            AddObject(_project, SymbolConfigFactory, _application, "Symbols");

            // A new factory instance is asked about the application as parent.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(SymbolConfigFactory);
            // With one already there, the factory refuses the application as parent for another.
            Assert.False(factory.AcceptsParentObject(SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, _application).Object));
        }

        /// <summary>The entries of Add Object with the application selected, as its menu lists them.</summary>
        string[] AddObjectEntries()
        {
            // Selects the application's node in the structured view, since the entries are listed
            // for the project's selection.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(_application) };
            // The list command is created by type id; its Subcommands are the entry texts.
            return ((IListCommand)ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"))).Subcommands;
        }

        [Fact]
        public void TheEditorListsTheVariablesOfTheApplication()
        {
            // The library is needed for the generation below to succeed.
            InstallIecVarAccessLibrary();
            AddGvl(_project, _application);
            Guid symbols = AddObject(_project, SymbolConfigFactory, _application, "Symbols");
            // Code is generated before the editor opens.
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_application, false, false));
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            frame.Show();
            IEditorView view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, symbols), Guid.Empty, null);
            try
            {
                // Compared by type name.
                Assert.Equal("SymbolConfigEditor", view.GetType().Name);
                // Ticks the editor's private menu item that shows variables not yet configured,
                // then pumps so the tree refills.
                Field<ToolStripMenuItem>(view, "_showUnconfiguredFromProjectToolStripButton").Checked = true;
                EditorFrame.Pump();

                // Names of all nodes below the sentinel, at every depth.
                string[] names = Names(Field<TreeTableView>(view, "_treeTableView").Model.Sentinel).ToArray();
                Assert.Contains("GVL", names);
                Assert.Contains("g_nSpeed", names);
                Assert.Contains("g_bRunning", names);
            }
            finally
            {
                frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }
        }

        [Fact]
        public void VariablesTickedByMouseInTheEditorAreInTheSymbolFileWithTheirAccess()
        {
            // The test PLC, whose symbol configuration is generated as an application of its own.
            _project.Close();
            // The editor frame's helper makes its own project with the test PLC.
            using (EditorFrame f = new EditorFrame())
            {
                Guid gvl = AddObject(f.P.Project, Part109_GVLObject.GvlFactory, f.P.Application, "GVL");
                Part109_GVLObject.SetText(f.P.Project, gvl, "VAR_GLOBAL\r\n\tgRW : INT;\r\n\tgRO : INT;\r\nEND_VAR");
                // Opens the symbol configuration's editor in the frame.
                IEditorView view = f.Open(AddObject(f.P.Project, SymbolConfigFactory, f.P.Application, "Symbols"));
                // Build works on the active application, so it is set first.
                f.P.Project.ActiveApplication = f.P.Application;
                ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
                // Build > Build makes the language model that the editor lists (its hint: build the application).
                commands.ExecuteCommand(Build);
                // Lets the editor take up the built language model before its state is checked.
                EditorFrame.Pump();
                // The editor's private _pouModel must report, through LanguageModelUpToDate, that
                // it follows the build.
                object model = Field<object>(view, "_pouModel");
                Assert.True((bool)model.GetType().GetProperty("LanguageModelUpToDate").GetValue(model));
                // Shows the unconfigured variables so gRW and gRO are listed.
                Field<ToolStripMenuItem>(view, "_showUnconfiguredFromProjectToolStripButton").Checked = true;
                EditorFrame.Pump();

                // Each variable's check box (the first pixels of its name cell) ticked; gRO's access cell clicked on to Read.
                TreeTableView tree = Field<TreeTableView>(view, "_treeTableView");
                // Row looks only at shown rows, so every node is expanded first.
                tree.ExpandAll();
                EditorFrame.Pump();
                foreach (string stName in new[] { "gRW", "gRO" })
                    TreeTableCells.Click(tree, Row(tree, stName), 0, 5);
                // Found again after the clicks, to read its access cell and click it.
                TreeTableViewNode gRO = Row(tree, "gRO");
                // A click on the access cell gives the next access (ReadWrite, Write, Error, Read); a pause between clicks.
                for (int i = 0; i < 4 && ((SymbolAccessRightsData)gRO.CellValues[1]).Access != SymbolAccess.Read; i++)
                {
                    TreeTableCells.Xdo("sleep 0.6");
                    TreeTableCells.Click(tree, gRO, 1);
                }
                // The access cell's text (as copied or searched) names the access.
                Assert.Equal(SymbolAccess.Read.ToString(), tree.Model.GetColumnRenderer(1).GetStringRepresentation(gRO, 1));
                // Generates through the command, as the menu does.
                commands.ExecuteCommand(GenerateCode);

                XElement[] nodes = XDocument.Load(Path.Combine(Path.GetDirectoryName(f.P.Project.Path), "Objects.PLC.Application.xml")).Descendants().Where(e => e.Attribute("name") != null).ToArray();
                // gRW was only ticked, so it carries ReadWrite.
                Assert.Equal("ReadWrite", (string)nodes.Single(e => (string)e.Attribute("name") == "gRW").Attribute("access"));
                Assert.Equal(SymbolAccess.Read.ToString(), (string)nodes.Single(e => (string)e.Attribute("name") == "gRO").Attribute("access"));
            }
        }

        /// <summary>Space on a variable's selected row ticks it as a click on its box does (it stepped the access to Error).</summary>
        [Fact]
        public void SpaceOnAVariablesRowTicksItAsAClickDoes()
        {
            _project.Close();
            using (EditorFrame f = new EditorFrame())
            {
                // One INT global named gRW.
                Guid gvl = AddObject(f.P.Project, Part109_GVLObject.GvlFactory, f.P.Application, "GVL");
                Part109_GVLObject.SetText(f.P.Project, gvl, "VAR_GLOBAL\r\n\tgRW : INT;\r\nEND_VAR");
                IEditorView view = f.Open(AddObject(f.P.Project, SymbolConfigFactory, f.P.Application, "Symbols"));
                f.P.Project.ActiveApplication = f.P.Application;
                ICommandManager2 commands = (ICommandManager2)SystemInstances.Engine.CommandManager;
                // Built first so the editor lists gRW.
                commands.ExecuteCommand(Build);
                EditorFrame.Pump();
                Field<ToolStripMenuItem>(view, "_showUnconfiguredFromProjectToolStripButton").Checked = true;
                TreeTableView tree = Field<TreeTableView>(view, "_treeTableView");
                tree.ExpandAll();
                EditorFrame.Pump();

                // The row selected by a click on its name (right of the box), then Space.
                TreeTableCells.Click(tree, Row(tree, "gRW"), 0, 60);
                // The Space key is sent to the focused tree.
                TreeTableCells.Xdo("key space");
                commands.ExecuteCommand(GenerateCode);

                XElement[] nodes = XDocument.Load(Path.Combine(Path.GetDirectoryName(f.P.Project.Path), "Objects.PLC.Application.xml")).Descendants().Where(e => e.Attribute("name") != null).ToArray();
                // Ticking by Space gives the same ReadWrite as ticking by click.
                Assert.Equal("ReadWrite", (string)nodes.Single(e => (string)e.Attribute("name") == "gRW").Attribute("access"));
            }
        }

        [Fact]
        public void TheSymbolsColumnShowsALongNameWholeAfterBuild()
        {
            _project.Close();
            using (EditorFrame f = new EditorFrame())
            {
                // A name chosen longer than a narrow column would show.
                const string stName = "g_nAVeryLongVariableNameForTheSymbols";
                Guid gvl = AddObject(f.P.Project, Part109_GVLObject.GvlFactory, f.P.Application, "GVL");
                Part109_GVLObject.SetText(f.P.Project, gvl, "VAR_GLOBAL\r\n\t" + stName + " : INT;\r\nEND_VAR");
                IEditorView view = f.Open(AddObject(f.P.Project, SymbolConfigFactory, f.P.Application, "Symbols"));
                f.P.Project.ActiveApplication = f.P.Application;
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(Build);
                EditorFrame.Pump();
                Field<ToolStripMenuItem>(view, "_showUnconfiguredFromProjectToolStripButton").Checked = true;
                // The tree is read through the editor's private field, as in the other editor
                // tests.
                TreeTableView tree = Field<TreeTableView>(view, "_treeTableView");
                tree.ExpandAll();
                EditorFrame.Pump();

                // The name cell (right of its row's indentation) is as wide as the name drawn in bold (the columns were made 150 wide).
                TreeTableViewNode row = Row(tree, stName);
                // The bold font is made from the tree's own font and disposed after measuring.
                using (Font bold = new Font(tree.Font, FontStyle.Bold))
                    Assert.True(row.GetBounds(0, CellBoundsPortion.Content).Width >= TextRenderer.MeasureText(stName, bold).Width,
                        "name cell " + row.GetBounds(0, CellBoundsPortion.Content).Width);
            }
        }

        /// <summary>
        /// Command ids used with ExecuteCommand: code generation and Build.
        /// </summary>
        static readonly Guid GenerateCode = new Guid("{095EB048-7E69-4a49-8C7C-3B3EFB494BC5}");
        static readonly Guid Build = new Guid("{A0DA4287-64ED-459e-81F0-98AB3667A58F}");

        /// <summary>The shown row whose name cell reads the name.</summary>
        static TreeTableViewNode Row(TreeTableView tree, string stName)
        {
            // Walks the shown rows from the top and returns the first whose column-0 text is the
            // name. First throws when no shown row has it, for example when its parent is
            // collapsed.
            return Enumerable.Range(0, tree.VisibleRowCount).Select(tree.GetNodeAtRow).First(n => tree.Model.GetColumnRenderer(0).GetStringRepresentation(n, 0) == stName);
        }

        static T Field<T>(object owner, string stName)
        {
            // GetField with NonPublic and Instance finds private fields declared on the runtime
            // type, but not private ones of its base types. A missing name gives null, and
            // GetValue on null throws.
            return (T)owner.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The names of the nodes below the node (the editor's nodes keep them in their field Name).</summary>
        static System.Collections.Generic.IEnumerable<string> Names(ITreeTableNode node)
        {
            // Every node below the given one, at any depth, by its Name field.
            return Nodes(node).Select(Name);
        }

        /// <summary>
        /// Depth-first: each child is yielded before its own children, and the node passed in is
        /// not yielded.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ITreeTableNode> Nodes(ITreeTableNode node)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                ITreeTableNode child = node.GetChild(i);
                yield return child;
                foreach (ITreeTableNode grandChild in Nodes(child))
                    yield return grandChild;
            }
        }

        static string Name(ITreeTableNode node)
        {
            // Starts from the node's runtime type and goes up through its base types.
            FieldInfo name = null;
            for (Type t = node.GetType(); name == null; t = t.BaseType)
                name = t.GetField("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // The value of the first Name field found, read as a string.
            return (string)name.GetValue(node);
        }
    }
}
