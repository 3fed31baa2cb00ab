/*
 * Runs Python scripts through the engine's script executor and checks what they print. Before each
 * run, the test PLC description is imported into the device repository if it is not there yet.
 * Only messages in the script category are collected. Scripts create projects in a fresh temp
 * folder, add and configure devices, save, reopen and print what they read back. Errors caught
 * inside a script are printed; uncaught ones reach the test as InvalidOperationException. The
 * remaining tests call the language model directly: the IEC scanner's token stream, reading
 * literal text into a value and type class, and writing values back as literals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 094, the device functions of scripts: `project.add(...)` adds a device of an installed
    /// description (through the add-device command), a device's simulation, enable, parameters; and
    /// the stand-in language model's IEC scanner and literal converters that 094 and 097 rely on.
    /// </summary>
    public class Part094_ScriptDriverDeviceObject
    {
        /// <summary>
        /// Type guid of the message category the scripts' printed text arrives in; RunInProcess
        /// keeps only messages of this category.
        /// </summary>
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        /// <summary>The test PLC of tests/Program.Tests/Data/Devices, installed in the device repository.</summary>
        private const string PlcAdd = "proj.add('PLC', 4096, '1000 0001', '1.0.0.0', None)\n";

        private static void InstallTestPlc()
        {
            Platform.Start();
            // Services are looked up by the full name of their interface.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            if (repository.GetDevice(repository.CreateDeviceIdentification(4096, "1000 0001", "1.0.0.0")) == null)
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
        }

        /// <summary>A new folder with the script file; the script finds its folder in `folder`.</summary>
        private static string Script(string stSource)
        {
            // Each call makes a new folder named by a fresh GUID, so scripts of different tests
            // never share project files.
            string stFolder = Path.Combine(Path.GetTempPath(), "part094_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stPath = Path.Combine(stFolder, "job.py");
            // The first script line binds folder; the r'' raw string keeps the backslashes of a
            // Windows temp path literal.
            File.WriteAllText(stPath, "folder = r'" + stFolder + "'\n" + stSource);
            return stPath;
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        private static List<string> RunInProcess(string stSource)
        {
            // Each run installs the test PLC, makes its own executor and loads its drivers before
            // the file executes.
            InstallTestPlc();
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            // The category object's TypeGuidAttribute decides the filter; a category without the
            // attribute gives null and is skipped.
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                // The application's library placeholder (part 123) names no installed library here: its warning is left out.
                if (attribute != null && attribute.Guid == ScriptCategoryGuid && message.Text != "One or more libraries failed to load.")
                    texts.Add(message.Text);
            };
            // The handler is attached only for the run and removed in finally, so a failing script
            // leaves it attached to nothing later.
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                // An exception from ExecuteFile passes on to the caller after the handler is
                // removed; the failure tests catch it with Assert.Throws.
                executor.ExecuteFile(Script(stSource));
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            return texts;
        }

        [Fact]
        public void ScriptAddsDeviceSetsItUpSavesAndFindsItAgainAfterReopening()
        {
            // The gateway on this machine, added through the online manager as the user adds one.
            Platform.Start();
            // The service is cast to the concrete OnlineManager to make gateway parameters and add
            // a gateway.
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            // Parameter 0 is set to "localhost", and the first gateway driver the manager lists is
            // used.
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part094 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            // walk prints the " > "-joined name path of each object that has no children; the
            // non-empty path check keeps the project itself out if it has none. After reopening,
            // the script prints the device's identification, then its simulation mode, gateway and
            // repr of its address.
            List<string> texts = RunInProcess(
                "path = folder + '/Dev.project'\n" +
                "proj = projects.create(path, True)\n" +
                PlcAdd +
                "dev = proj.find('PLC', True)[0]\n" +
                "dev.set_simulation_mode(True)\n" +
                "dev.set_gateway_and_address('" + gateway.GatewayGuid + "', '0001')\n" +
                "proj.save()\n" +
                "proj.close()\n" +
                "proj = projects.open(path)\n" +
                "def walk(obj, path):\n" +
                "    children = obj.get_children(False)\n" +
                "    if not children and path:\n" +
                "        print(' > '.join(path))\n" +
                "    for child in children:\n" +
                "        walk(child, path + [child.get_name(False)])\n" +
                "walk(proj, [])\n" +
                "dev = proj.find('PLC', True)[0]\n" +
                "print(dev.is_device, dev.get_device_identification())\n" +
                "print(dev.get_simulation_mode(), dev.get_gateway(), repr(dev.get_address()))\n" +
                "proj.close()\n");
            // The gateway is removed once the script has read it back.
            onlineMgr.RemoveGateway(gateway.GatewayGuid);

            // The Application holds its library manager once something has chosen it (part 123 through 027).
            // 073 adds the style image pool "__VisualizationStyle" to each primary project.
            texts.RemoveAll(text => text == "__VisualizationStyle");
            // The Application leaf must be present, but only its prefix is compared; removing it
            // leaves the remaining lines in a fixed order.
            int nPlc = texts.FindIndex(text => text.StartsWith("PLC > Plc Logic > Application"));
            Assert.True(nPlc >= 0);
            texts.RemoveAt(nPlc);
            // Expected lines are the two project-level leaves and the two prints; Python prints
            // True, the DeviceID text, the gateway guid and the address quoted by repr.
            Assert.Equal(new[]
            {
                "Project Information",
                "Project Settings",
                "True DeviceID(type=4096, Id='1000 0001', Version='1.0.0.0')",
                "True " + gateway.GatewayGuid + " '0001'"
            }, texts.ToArray());
        }

        [Fact]
        public void AddOfAnIdNoDescriptionHasFailsNamingTheId()
        {
            // The script's try/finally closes the project even though add raises; the error then
            // leaves the script and arrives as InvalidOperationException.
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => RunInProcess(
                "proj = projects.create(folder + '/Missing.project', True)\n" +
                "try:\n" +
                "    proj.add('X', 4096, '9999 0042', '', None)\n" +
                "finally:\n" +
                "    proj.close()\n"));

            // The message names the id that has no description, but not type 4096, which the
            // installed test PLC shares.
            Assert.StartsWith("No device description was found", error.Message);
            Assert.Contains("DeviceID=9999 0042", error.Message);
            Assert.DoesNotContain("DeviceType=", error.Message);
        }

        [Fact]
        public void AddRefusesANameThatIsNoIdentifierWithTheDevicesMessage()
        {
            // '1 bad' raises and its text is printed; 'PLC1' succeeds; the last print lists the
            // device children, showing the refused add left no device behind.
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/Names.project', True)\n" +
                "for name in ['1 bad', 'PLC1']:\n" +
                "    try:\n" +
                "        proj.add(name, 4096, '1000 0001', '1.0.0.0', None)\n" +
                "    except Exception as e:\n" +
                "        print(str(e))\n" +
                "print([c.get_name(False) for c in proj.get_children(False) if c.is_device])\n" +
                "proj.close()\n");

            // str(e) starts with "Exception was raised: ", followed by the device's own message
            // about the name.
            Assert.Equal(new[] { "Exception was raised: The name '1 bad' is invalid.", "['PLC1']" }, texts.ToArray());
        }

        [Fact]
        public void KnownIdWithAnUninstalledVersionNamesOnlyTheVersion()
        {
            // Type and id match the installed PLC and only version 9.9 does not; the message then
            // ends with the version and names no id.
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => RunInProcess(
                "proj = projects.create(folder + '/Version.project', True)\n" +
                "try:\n" +
                "    proj.add('X', 4096, '1000 0001', '9.9', None)\n" +
                "finally:\n" +
                "    proj.close()\n"));

            Assert.EndsWith("DeviceVersion=9.9", error.Message);
            Assert.DoesNotContain("DeviceID=", error.Message);
        }

        [Fact]
        public void ParameterWrittenByScriptIsKeptAndDisableIsUndone()
        {
            // The first print shows 2 parameters, and "Cycle time" has id 1000 and value 10;
            // contains takes an id (1001 is present) or a name ("Nothing" is not). The value is
            // set to '20', and disable is followed by enable before saving. After reopening,
            // by_id(1000) gives 20 and the device is enabled; indexing a missing name raises
            // KeyError.
            List<string> texts = RunInProcess(
                "path = folder + '/Param.project'\n" +
                "proj = projects.create(path, True)\n" +
                PlcAdd +
                "dev = proj.find('PLC', True)[0]\n" +
                "params = dev.device_parameters\n" +
                "p = params['Cycle time']\n" +
                "print(len(params), p.id, p.value, params.contains(1001), params.contains('Nothing'))\n" +
                "p.value = '20'\n" +
                "dev.disable()\n" +
                "print(dev.is_enabled())\n" +
                "dev.enable()\n" +
                "proj.save()\n" +
                "proj.close()\n" +
                "proj = projects.open(path)\n" +
                "dev = proj.find('PLC', True)[0]\n" +
                "print(dev.device_parameters.by_id(1000).value, dev.is_enabled())\n" +
                "try:\n" +
                "    dev.device_parameters['Nothing']\n" +
                "except KeyError:\n" +
                "    print('no parameter Nothing')\n" +
                "proj.close()\n");

            // Each print comes back as one line, in the order the script ran.
            Assert.Equal(new[] { "2 1000 10 True False", "False", "20 True", "no parameter Nothing" }, texts.ToArray());
        }

        [Fact]
        public void GatewayAndAddressAreGivenTogetherOrNotAtAll()
        {
            // Both half-given pairs are refused, an address with an empty gateway and a gateway
            // with an empty address, and each message is printed in loop order.
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/Gw.project', True)\n" +
                PlcAdd +
                "dev = proj.find('PLC', True)[0]\n" +
                "for gw, addr in [('', '0000.0001'), ('{8d5e0b17-2ad3-4b4e-9ef5-0c9e5c5f2a11}', '')]:\n" +
                "    try:\n" +
                "        dev.set_gateway_and_address(gw, addr)\n" +
                "    except Exception as e:\n" +
                "        print(str(e))\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "Address given with empty gateway", "Gateway given with empty address" }, texts.ToArray());
        }

        /// <summary>
        /// Scans until EndOfText, which is not itself added. An operator token is written as
        /// "Operator:" plus its operator name, and any other token as its TokenType name;
        /// bWithComments decides whether comments come back as tokens.
        /// </summary>
        private static List<string> Tokens(string stText, bool bWithComments)
        {
            Platform.Start();
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, false, bWithComments, false, false);
            List<string> types = new List<string>();
            IToken token;
            while (scanner.GetNext(out token) != TokenType.EndOfText)
                types.Add(token.Type == TokenType.Operator ? "Operator:" + scanner.GetOperator(token) : token.Type.ToString());
            return types;
        }

        /// <summary>
        /// Spells an operator as Tokens does, for the expected lists.
        /// </summary>
        private static string Op(Operator op)
        {
            return "Operator:" + op;
        }

        /// <summary>The name of the token type as Tokens gives it (the enum has further spellings of some types).</summary>
        private static string T(TokenType type)
        {
            return type.ToString();
        }

        [Fact]
        public void ScannerTellsKeywordsIdentifiersAndLiteralsApart()
        {
            // With comments off, the nested (* *) comment and the trailing // comment yield
            // nothing. Keywords come back as operators in any case ("if", "THEN"). 16#FF and
            // INT#-5 are Integer, T#1m30s is Duration, 1.5E3 is Real, 'it$'s' is Char, "w" is
            // WChar, and D#/TOD# are Date and TimeOfDay.
            Assert.Equal(new[]
            {
                Op(Operator.PROGRAM), T(TokenType.Identifier), Op(Operator.SEMICOLON), Op(Operator.IF), T(TokenType.Identifier), Op(Operator.GE),
                T(TokenType.Integer), Op(Operator.THEN), T(TokenType.Identifier), Op(Operator.ASSIGN), T(TokenType.Duration), Op(Operator.ADD), T(TokenType.Real),
                Op(Operator.SEMICOLON), T(TokenType.Char), T(TokenType.WChar), T(TokenType.Integer), T(TokenType.Date), T(TokenType.TimeOfDay)
            }, Tokens("PROGRAM prg (* a (* nested *) comment *) ; if x >= 16#FF THEN y := T#1m30s + 1.5E3; 'it$'s' \"w\" INT#-5 D#2024-01-31 TOD#12:00:00 // end", false));

            // With comments on, both comment forms come back as Comment tokens around the
            // identifier.
            Assert.Equal(new[] { T(TokenType.Comment), T(TokenType.Identifier), T(TokenType.Comment) }, Tokens("(* c *) Drive_1 // c", true));
            // The device scan appends '_' to a name whose first token is a keyword (097): INT is one, Int_1 isn't.
            Assert.StartsWith("Operator:", Tokens("int", false)[0]);
            Assert.Equal(T(TokenType.Identifier), Tokens("Int_1", false)[0]);
        }

        /// <summary>
        /// The value starts as null and the class as None; the IEC converter fills both through
        /// ref, and text it refuses throws FormatException.
        /// </summary>
        private static object Value(string stLiteral, out TypeClass typeClass)
        {
            Platform.Start();
            object value = null;
            typeClass = TypeClass.None;
            SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue(stLiteral, ref value, ref typeClass);
            return value;
        }

        /// <summary>
        /// Traces: unprefixed integers are DInt until too large (3000000000 becomes LInt), and "_"
        /// separators are dropped (-2_000). TIME counts milliseconds (1m30s500ms = 60000+30000+500
        /// = 90500) and LTIME nanoseconds (1ms2us = 1002000). DATE counts seconds (one day = 86400)
        /// and TOD milliseconds (01:00:00.25 = 3600250). $' gives ', $N a newline and $41 the
        /// character 'A'.
        /// </summary>
        [Theory]
        [InlineData("16#FF", 255, TypeClass.DInt)]
        [InlineData("-2_000", -2000, TypeClass.DInt)]
        [InlineData("INT#-5", (short)-5, TypeClass.Int)]
        [InlineData("BYTE#2#1010", (byte)10, TypeClass.Byte)]
        [InlineData("3000000000", 3000000000L, TypeClass.LInt)]
        [InlineData("true", true, TypeClass.Bool)]
        [InlineData("1.5E3", 1500.0, TypeClass.LReal)]
        [InlineData("REAL#2", 2.0f, TypeClass.Real)]
        [InlineData("'it$'s$N$41'", "it's\nA", TypeClass.String)]
        [InlineData("\"say $\"hi$\"\"", "say \"hi\"", TypeClass.WString)]
        [InlineData("T#1m30s500ms", 90500u, TypeClass.Time)]
        [InlineData("T#1.5s", 1500u, TypeClass.Time)]
        [InlineData("LTIME#1ms2us", 1002000ul, TypeClass.LTime)]
        [InlineData("D#1970-01-02", 86400u, TypeClass.Date)]
        [InlineData("TOD#01:00:00.25", 3600250u, TypeClass.TimeOfDay)]
        public void LiteralIsReadIntoItsValueAndTypeClass(string stLiteral, object expected, TypeClass expectedClass)
        {
            TypeClass typeClass;
            object value = Value(stLiteral, out typeClass);

            Assert.Equal(expected, value);
            Assert.Equal(expectedClass, typeClass);
        }

        /// <summary>
        /// Refused: 200 exceeds SINT's range of -128..127, G is no hex digit, TIME is not negative,
        /// 5us is finer than the milliseconds TIME counts in, the quote is not closed, x is an
        /// identifier, and "1 2" is two literals.
        /// </summary>
        [Theory]
        [InlineData("SINT#200")]
        [InlineData("16#1G")]
        [InlineData("T#-1s")]
        [InlineData("T#5us")]
        [InlineData("'open")]
        [InlineData("x")]
        [InlineData("1 2")]
        public void TextThatIsNoLiteralOrOutOfRangeIsRefused(string stLiteral)
        {
            TypeClass typeClass;
            Assert.Throws<FormatException>(() => Value(stLiteral, out typeClass));
        }

        [Fact]
        public void ValuesAreWrittenAsLiteralsThatReadBackToThem()
        {
            Platform.Start();
            // The two converters differ only in their arguments; the second writes integers in
            // hex.
            IConverterToIEC decimalConverter = SystemInstances.LanguageModelMgr.GetConverterToIEC(false, false, DisplayMode.Full);
            IConverterToIEC hexConverter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            Assert.Equal("-5", decimalConverter.GetLiteralText((short)-5, TypeClass.Int));
            // In hex, INT -5 is written as its 16-bit two's complement, 16#FFFB.
            Assert.Equal("16#FFFB", hexConverter.GetLiteralText((short)-5, TypeClass.Int));
            Assert.Equal("2.0", decimalConverter.GetLiteralText(2.0, TypeClass.LReal));
            // 90000001 ms = 86400000 (1 day) + 3600000 (1 h) + 1 ms; zero parts are left out, and
            // zero itself is written T#0ms.
            Assert.Equal("T#1d1h1ms", decimalConverter.GetLiteralText(90000001u, TypeClass.Time));
            Assert.Equal("T#0ms", decimalConverter.GetLiteralText(0u, TypeClass.Time));
            // DATE_AND_TIME counts seconds: 86401 is one day plus one second after the epoch.
            Assert.Equal("DT#1970-01-02-00:00:01", decimalConverter.GetLiteralText(86401u, TypeClass.DateAndTime));

            string stLiteral = decimalConverter.GetLiteralText("50$ 'off'\t", TypeClass.String);
            // $ becomes $$, a quote becomes $' and a tab becomes $T; reading the literal back
            // gives the original string.
            Assert.Equal("'50$$ $'off$'$T'", stLiteral);
            TypeClass typeClass;
            Assert.Equal("50$ 'off'\t", Value(stLiteral, out typeClass));
        }
    }
}
