using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.VisualElem;
using Xunit;

namespace Program.Tests
{
    // Part 064 VisualElem: the expression generator {09042DCE-...} that the visualization's code
    // generation (part 073) asks for the IEC access path of a node of an element's type-node tree.
    public class Part064_VisualElem
    {
        static readonly Guid ExpressionGenerator = new Guid("{09042DCE-016A-4E51-AD46-BF1D9859039B}");

        /// <summary>A type of a type node by its name (the language model's types give it otherwise).</summary>
        class NamedType : TypeNodeType
        {
            public NamedType(string stName)
            {
                m_name = stName;
                m_qualifiedName = stName;
            }
        }

        /// <summary>The member iX of the element's position m_Pos (a VisuStructPoint).</summary>
        static ITypeNode PositionX()
        {
            StructuredTypeNode position = new StructuredTypeNode(null, "m_Pos", false, new NamedType("VisuStructPoint"), null, null);
            return new BasicTypeNode(position, "iX", new NamedType("INT"), true, null, null);
        }

        static ITypeNodeExpressionGenerator Generator()
        {
            Platform.Start();
            return (ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(ExpressionGenerator);
        }

        [Fact]
        public void PathRunsFromTheRootNodeBehindThePrefix()
        {
            ITypeNodeExpressionGenerator generator = Generator();
            generator.Prefix = "inst";
            generator.Node = PositionX();

            Assert.Equal("inst.m_Pos.iX", generator.Expression);
        }

        [Fact]
        public void PathStartsBelowTheNodeOfTheGivenType()
        {
            ITypeNodeExpressionGenerator generator = Generator();
            generator.Prefix = "inst.";
            generator.GenerateUpToTypeName = "visustructpoint";
            generator.Node = PositionX();

            Assert.Equal("inst.iX", generator.Expression);
        }
    
        [Fact]
        public void ImageChoiceOffersTheImagesOfTheApplicationsPool()
        {
            // The image input of an element's property (e.g. the visualization's Background > Bitmap) lists the images
            // of the pools that the image pool searcher {9FA073FA-...} gives in its search order.
            using (TaskProject p = new TaskProject())
            {
                Guid pool = p.Add(new Guid("{394FA7D9-6F2F-4cd0-8FC5-6C3F0BBF1344}"), p.Application, "ImagePool");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, pool);
                ((ImagePoolObject)mo.Object).AddNewItem("Logo", "logo.png", false, false, PELTELOR.ElreVia.Core.External.AutoUpdateMode.Never);
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                Icon[] icons;
                string[] texts, descriptions;
                bool bKeywords;
                new InputAssistantImagePoolTreeTableViewEditor(p.Project.Handle, p.Application).TextIntellisenseCallbackHelper(
                    string.Empty, out icons, out texts, out descriptions, out bKeywords, p.Project.Handle, p.Application);

                Assert.Equal(new[] { "ImagePool.Logo" }, texts);
            }
        }

        /// <summary>Operator op_Xxx of 064's internal TypeSafeInteger (the elements' geometry computes with it) on value1 and value2.</summary>
        static object Calculate(string stOperator, object value1, object value2)
        {
            Type type = typeof(GenericVisualElem).Assembly.GetType("PELTELOR.ElreVia.VisualElem.TypeSafeInteger");
            object operand1 = type.GetConstructor(new[] { typeof(object) }).Invoke(new[] { value1 });
            return type.GetMethod(stOperator).Invoke(null, new[] { operand1, value2 });
        }

        [Fact]
        public void ArithmeticOnADintWithAByteKeepsTheDintsRange()
        {
            // The result has the type of the first operand: 1000 + a byte 1 gave 233, cut to the byte's 8 bits.
            Assert.Equal(1001, Calculate("op_Addition", 1000, (byte)1));
            Assert.Equal(999, Calculate("op_Subtraction", 1000, (byte)1));
            Assert.Equal(500, Calculate("op_Division", 1000, (byte)2));
        }

        /// <summary>A view (of the given interface) that takes every call and answers none.</summary>
        class NullView : System.Runtime.Remoting.Proxies.RealProxy
        {
            public NullView(Type type) : base(type) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                return new System.Runtime.Remoting.Messaging.ReturnMessage(null, null, 0, null, (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg);
            }
        }

        [Fact]
        public void ANegativeTickMarkDistanceOfATraceAxisIsNotStored()
        {
            // A trace element's axis with fixed bounds 0..100 and fixed tick spacing; its tick distance is typed as -5.
            Assembly a = typeof(GenericVisualElem).Assembly;
            var axis = new PELTELOR.ElreVia.VisualElem.Trace.Objects.AxisSettings { Mode = PELTELOR.ElreVia.TraceObject.EAxisScaleMode.Fixed, MaxVal = 100, TickMarkFixedSpacing = true };
            object view = new NullView(a.GetType("PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis.IAxisSettingsControlModelListener")).GetTransparentProxy();
            using (TaskProject p = new TaskProject())
            {
                object controller = Activator.CreateInstance(a.GetType("PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis.AxisSettingsControlController"), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { view, null, null, p.Project.Handle, Guid.Empty, null }, null);
                controller.GetType().GetMethod("Initialize").Invoke(controller, new[] { axis, Enum.ToObject(a.GetType("PELTELOR.ElreVia.VisualElem.Trace.Objects.EAxis"), 1), new PELTELOR.ElreVia.VisualElem.Trace.Objects.TraceMgrPacket() });

                controller.GetType().GetMethod("TickMarkDistanceChanged").Invoke(controller, new object[] { "-5" });
            }
            Assert.Equal(1.0, axis.TickMarkFixedDistance);
        }

        /// <summary>The type-node tree (the element's properties) of a function block with the input a of the given type (and
        /// what follows it: more inputs, with their attribute pragmas).</summary>
        static TypeNode[] Tree(string stType)
        {
            Platform.Start();
            PELTELOR.ElreVia.Core.LanguageModel.IParser3 parser = (PELTELOR.ElreVia.Core.LanguageModel.IParser3)SystemInstances.LanguageModelMgr.CreateParser(
                SystemInstances.LanguageModelMgr.CreateScanner("FUNCTION_BLOCK FB_Test VAR_INPUT a : " + stType + "; END_VAR", false, false, false, true));
            return new TypeTreeGenerator(parser.ParseInterface()).BuildTree();
        }

        [Fact]
        public void AnArrayOfArraysHasANodePerIndexOfItsOwnBounds()
        {
            // The upper bound was read from the inner array's bounds: 2 nodes for the 3 indexes.
            Assert.Equal(3, Assert.Single(Tree("ARRAY [1..3] OF ARRAY [1..2] OF INT")).ChildCount);
            Assert.Single(Tree("ARRAY [1..3, 1..2] OF INT"));
        }

        [Fact]
        public void ATextIdTakesNoExpressionAndAnAnimationIsNotIgnoredOffline()
        {
            // The text id and the animated colour of an element's inputs each get their own implied attributes.
            TypeNode[] nodes = Tree("INT; {attribute 'TextIdNode'} sTextId : STRING; {attribute 'Animation'} dwColor : DWORD");

            Assert.True(nodes[1].Attributes.HasAttribute("IgnoreOffline"));
            Assert.False(nodes[1].Attributes.HasAttribute("ExpressionAllowed"));
            Assert.True(nodes[2].Attributes.HasAttribute("ExpressionAllowed"));
            Assert.False(nodes[2].Attributes.HasAttribute("IgnoreOffline"));
        }

        [Fact]
        public void WebVisualizationXmlOfANewFrameSelectionActionNamesItsLocalType()
        {
            // A "change the frame's visualization" action as its factory makes it is a local selection with no frame
            // chosen yet; the web visualization's XML of it is its configuration type alone.
            FrameSelectionChangeInputAction action = (FrameSelectionChangeInputAction)new FrameSelectionChangeInputActionFactory().CreateInputAction();
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Action");
            action.AppendConfigurationXmlSnippet(null, null, writer);
            writer.WriteEndElement();
            writer.Flush();

            Assert.Equal("<Action><ConfigurationType>Locally</ConfigurationType></Action>", text.ToString());
        }

        [Fact]
        public void AnOldExecuteProgramCommandRunsTheClientProgramAfterEveryLoad()
        {
            // An Execute Command input action of an old version ("ExecuteProgram", the program's name bare) is
            // converted when the project is loaded; saved and loaded again it stays as it was converted.
            Platform.Start();
            ExecuteCommandItem item = new ExecuteCommandItem();
            item.Command = "ExecuteProgram";
            item.Parameter1 = "notepad.exe";

            item.AfterDeserialize();
            item.AfterDeserialize();

            Assert.Equal("ExecuteClientProgram", item.Command);
            Assert.Equal("'notepad.exe'", item.Parameter1);
        }

        [Fact]
        public void TextSuggestionsComeEmptyWhenTheStandardTextFilesFolderIsGone()
        {
            // The standard text file of the visualization options names a file in a folder that was removed since; a letter
            // typed into an element's text asks the text helper for the suggestions.
            Platform.Start();
            PELTELOR.ElreVia.Core.Options.IOptionKey options = SystemInstances.OptionStorage.GetRootKey(PELTELOR.ElreVia.Core.Options.OptionRoot.SystemUser).CreateSubKey("{246001F4-279D-43AC-B241-948EB31120E1}");
            options["StandardTextFile"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Texts.txt");
            try
            {
                Icon[] icons;
                string[] texts, descriptions;
                bool bKeywords;
                TextIntellisenseHelper.Singleton.TextIntellisenseCallbackHelper("a", out icons, out texts, out descriptions, out bKeywords, -1, Guid.Empty);

                Assert.Empty(texts);
            }
            finally
            {
                options.DeleteValue("StandardTextFile");
            }
        }
    }
}
