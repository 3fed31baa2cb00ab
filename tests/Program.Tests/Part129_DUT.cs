/*
 * Tests of the wizard page of a DUT object factory, which is created once per test from the
 * component manager by its GUID and paired with a fresh project. Tests set the page's controls by
 * name, run the page's validation, and then either build the object or read the batch arguments
 * the page produces. Building an object takes three steps in order: the factory's Create, the
 * object manager's AddObject under the Application, then the factory's ObjectCreated. Declarations
 * are read back as text through the project, also after it is reopened.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 129 DUT: data unit types added under the Application with the DUT wizard page
    // (structure, enumeration, alias, union; EXTENDS), kept with the project.
    public class Part129_DUT : IDisposable
    {
        /// <summary>
        /// Component GUID of the DUT object factory; it also serves as the factory id passed to
        /// _p.Add.
        /// </summary>
        static readonly Guid DutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// project, which Dispose releases.
        /// </summary>
        readonly LanguageObjectProject _p = new LanguageObjectProject();
        /// <summary>
        /// Every helper below works on this one factory's WizardPage, so control values set in one
        /// step of a test are still there in the next.
        /// </summary>
        readonly IObjectFactory2 _factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(DutFactory);

        public void Dispose()
        {
            _p.Dispose();
        }

        T Find<T>(string stName) where T : Control
        {
            // Searches all nested controls; Single throws on zero or several matches, so a renamed
            // or duplicated control fails the test at once.
            return (T)_factory.WizardPage.Controls.Find(stName, true).Single();
        }

        string Validate()
        {
            string stMessage = null;
            Control failed = null;
            // Null means the page accepted its input; otherwise the message the page filled in is
            // returned for the test to compare.
            return ((IValidateableControl)_factory.WizardPage).Validate(ref stMessage, ref failed) ? null : stMessage;
        }

        string Declaration(Guid guid)
        {
            // Reads the object by GUID, reaches its declaration through the DUT object's Interface
            // as a text declaration object, and returns the whole text.
            return ((ITextVarDeclObject)((IDUTObject)_p.Read(guid).Object).Interface).TextDocument.Text;
        }

        [Fact]
        public void StructureWithExtendsReadsItsDeclarationAndIsKeptAfterReopening()
        {
            Find<TextBox>("_nameTextBox").Text = "MyStruct";
            Find<CheckBox>("_extendsCheckBox").Checked = true;
            Find<TextBox>("_extendsTextBox").Text = "BaseStruct";
            Assert.Null(Validate());
            // The object comes from _factory.Create(), built from the wizard state just validated,
            // and is added under the Application with a fresh GUID.
            Guid dut = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, _p.Application, Guid.NewGuid(), _factory.Create(), "MyStruct", -1);
            // Called after the add so the factory sees the object under its project handle and
            // GUID.
            _factory.ObjectCreated(_p.Project.Handle, dut);

            const string stExpected = "TYPE MyStruct EXTENDS BaseStruct :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n";
            Assert.Equal(stExpected, Declaration(dut));
            _p.Reopen();
            // The same text after Reopen shows the declaration was stored with the project, not
            // only held in memory.
            Assert.Equal(stExpected, Declaration(dut));
            Assert.Contains("DUT...", _p.AddObjectEntries(_p.Application));
        }

        [Fact]
        public void WizardRefusesNoIdentifierNoIdentifierListAndAnAliasOfNoType()
        {
            Find<TextBox>("_nameTextBox").Text = "1abc";
            // "1abc" starts with a digit, so it is not an identifier.
            Assert.Equal("The name must be an identifier.", Validate());

            Find<TextBox>("_nameTextBox").Text = "T";
            Find<CheckBox>("_extendsCheckBox").Checked = true;
            Find<TextBox>("_extendsTextBox").Text = "A, 2B";
            // The list is refused for its second item "2B"; "A, B" passes below, so spaces after
            // the commas are accepted.
            Assert.Equal("The base types must be a list of identifiers, separated by commas.", Validate());
            Find<TextBox>("_extendsTextBox").Text = "A, B";
            Assert.Null(Validate());

            Find<RadioButton>("_aliasRadioButton").Checked = true;
            Find<TextBox>("_aliasBaseTypeTextBox").Text = "ARRAY [0..9] OF";
            // An ARRAY with no element type after OF is refused; adding INT makes it a data type.
            Assert.Equal("The base type must be a data type.", Validate());
            Find<TextBox>("_aliasBaseTypeTextBox").Text = "ARRAY [0..9] OF INT";
            Assert.Null(Validate());
            // With the alias option chosen, the first batch argument is the whole alias
            // declaration on one line.
            Assert.Equal("TYPE T : ARRAY [0..9] OF INT; END_TYPE\n", _factory.CreateBatchArgumentsFromWizardPage(_factory.WizardPage)[0]);
        }

        /// <summary>Extends "...": the Input Assistant's data unit types are the application's structures (it listed
        /// none: the page asks for the data unit kind, which no structure's signature had), not its aliases (an alias's
        /// signature was a structure's).</summary>
        [Fact]
        public void ExtendsInputAssistantOffersTheStructuresOfTheApplication()
        {
            _p.Add(DutFactory, _p.Application, "ST_Point", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\nEND_STRUCT\nEND_TYPE\n");
            _p.Add(DutFactory, _p.Application, "T_Speed", "TYPE T_Speed : INT; END_TYPE\n");
            _p.AddObjectEntries(_p.Application);
            Find<CheckBox>("_extendsCheckBox").Checked = true;
            string[] offered = null;
            // The first lambda runs against the dialog opened by the second action, the browse
            // button's click; it reads the offered names and closes the dialog.
            TaskEditorFrame.WithDialog("InputAssistantDialog", dialog =>
            {
                TaskEditorFrame.Field<TabControl>(dialog, "_tabControl").SelectedIndex = 1;
                TaskEditorFrame.Field<CheckBox>(dialog, "_structuredViewCheckBox").Checked = false;
                TreeTableView categories = TaskEditorFrame.Field<TreeTableView>(dialog, "_categoryView");
                foreach (TreeTableViewNode node in categories.Nodes)
                    node.Selected = true;
                // Lets the items view update for the categories just selected before it is read.
                Application.DoEvents();
                TreeTableView items = TaskEditorFrame.Field<TreeTableView>(dialog, "_itemsView");
                // Each row's model node exposes an Item property, read by reflection, whose Name
                // is the offered type.
                offered = items.Nodes.Select(n => ((IInputAssistantItem)items.GetModelNode(n).GetType().GetProperty("Item").GetValue(items.GetModelNode(n), null)).Name).ToArray();
                dialog.Close();
            }, () => Find<Button>("_extendsBrowseButton").PerformClick());
            // Only the structure is offered; the alias T_Speed, added just like it, is left out.
            Assert.Equal(new[] { "ST_Point" }, offered);
        }

        /// <summary>A DUT renamed (as one pasted where its name is taken) declares its new name.</summary>
        [Fact]
        public void ARenamedDutDeclaresItsNewName()
        {
            Guid dut = _p.Add(DutFactory, _p.Application, "E_Mode", "TYPE E_Mode :\n(Off, Run);\nEND_TYPE\n");
            SystemInstances.ObjectMgr.RenameObject(_p.Project.Handle, dut, "E_Mode_1");
            // Only the name in the TYPE line changes; the enumeration body stays as written.
            Assert.Equal("TYPE E_Mode_1 :\n(Off, Run);\nEND_TYPE\n", Declaration(dut));
        }

        [Fact]
        public void BatchArgumentsGiveTheWizardTheBaseTypeBack()
        {
            _factory.AssignBatchArgumentsToWizardPage(_factory.WizardPage, new[] { "TYPE S EXTENDS Base : STRUCT x : INT; END_STRUCT END_TYPE" });
            Assert.True(Find<CheckBox>("_extendsCheckBox").Checked);
            // Parsing the EXTENDS clause ticks the checkbox and puts the base type's name into the
            // text box.
            Assert.Equal("Base", Find<TextBox>("_extendsTextBox").Text);

            _factory.AssignBatchArgumentsToWizardPage(_factory.WizardPage, new[] { "TYPE S : STRUCT x : INT; END_STRUCT END_TYPE" });
            // A second assignment without EXTENDS clears the checkbox, so the page does not keep
            // values from an earlier assignment.
            Assert.False(Find<CheckBox>("_extendsCheckBox").Checked);
        }
    }
}
