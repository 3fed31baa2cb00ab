using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    public class Part137_Probe
    {
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid DutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
        readonly ITestOutputHelper _out;
        public Part137_Probe(ITestOutputHelper o) { _out = o; Platform.Start(); }

        static Platform.Run Run(string stFolder, string stExe, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Platform.BinFolder, stExe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = Platform.BinFolder };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(stFolder, "config");
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                var so = p.StandardOutput.ReadToEndAsync(); var se = p.StandardError.ReadToEndAsync();
                p.WaitForExit(180000);
                return new Platform.Run { ExitCode = p.ExitCode, Output = so.Result, Error = se.Result };
            }
        }

        static string Library(string stPath, string stTitle, string stCompany, string stScript, params string[] pous)
        {
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stPath + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = '" + stTitle + "'\npi.company = '" + stCompany + "'\npi.version = System.Version('3.5.0.0')\n" +
                stScript + "lib.save()\nlib.close()\n");
            IProject lib = SystemInstances.Engine.Projects.OpenProject(stPath);
            for (int i = 0; i < pous.Length; i += 2)
            {
                string d = pous[i + 1];
                Guid fg = d.StartsWith("INTERFACE") ? InterfaceFactory : d.StartsWith("TYPE") ? DutFactory : LanguageObjectProject.PouFactory;
                string[] args = d.StartsWith("INTERFACE") ? new[] { Guid.Empty.ToString(), d } : d.StartsWith("TYPE") ? new[] { d } : new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, d, "0" };
                IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(fg);
                Guid guid = SystemInstances.ObjectMgr.AddObject(lib.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(args), pous[i], -1);
                factory.ObjectCreated(lib.Handle, guid, args);
            }
            lib.Save();
            lib.Close();
            return stPath;
        }

        [Fact]
        public void Probe()
        {
            string f = Path.Combine(Path.GetTempPath(), "P137_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(f);
            var w = Stopwatch.StartNew();
            string stBase = Library(Path.Combine(f, "VisuElemBase.library"), "VisuElemBase", "System", string.Empty,
                "Visu_ElementInterface", "{attribute 'VisuElementInterface'}\n{attribute 'comment' := 'Version:1.0$NMaxUppercaseObfuscatingIdentifier:A$NMaxLowercaseObfuscatingIdentifier:a$N'}\nPROGRAM Visu_ElementInterface\n");
            Directory.CreateDirectory(Path.Combine(f, "base"));
            string stElems;
            try
            {
                stElems = Library(Path.Combine(f, "Part137Elems.library"), "Part137Elems", "ACME",
                    "pi.values['VisuBaseLibrariesAsUsed'] = ''\npi.values['VisuDoIecCodeConversion'] = True\n" +
                    "repo = librarymanager.insert_repository(r'" + Path.Combine(f, "base") + "', 'Part137Base', -1)\n" +
                    "librarymanager.install_library(r'" + stBase + "', repo, True)\n" +
                    "lib.get_library_manager().add_library('VisuElemBase, 3.5.0.0 (System)')\n",
                    "IVisualElement", "INTERFACE IVisualElement\n",
                    "VisuStructPosition", "TYPE VisuStructPosition :\nSTRUCT\n\tiX : INT;\n\tiY : INT;\n\tiWidth : INT;\n\tiHeight : INT;\nEND_STRUCT\nEND_TYPE\n",
                    "VisuStructColorSet", "TYPE VisuStructColorSet :\nSTRUCT\n\tdwFillColor : DWORD;\n\tdwFrameColor : DWORD;\nEND_STRUCT\nEND_TYPE\n",
                    "VisuStructColors", "TYPE VisuStructColors :\nSTRUCT\n\tNormalColors : VisuStructColorSet;\n\tAlarmColors : VisuStructColorSet;\nEND_STRUCT\nEND_TYPE\n",
                    "VisuStructTexts", "TYPE VisuStructTexts :\nSTRUCT\n\tpstText : STRING;\nEND_STRUCT\nEND_TYPE\n",
                    "VisuFbElemSimple", "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemSimple IMPLEMENTS IVisualElement\nVAR_INPUT\n\tm_StaticPosition : VisuStructPosition;\n\tm_StaticColors : VisuStructColors;\n\tm_StaticTexts : VisuStructTexts;\nEND_VAR\n");
            }
            finally
            {
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part137Base':\n        librarymanager.remove_repository(r, False)\n");
            }
            _out.WriteLine("libs " + w.Elapsed);
            Directory.CreateDirectory(Path.Combine(f, "libraries"));
            Directory.CreateDirectory(Path.Combine(f, "elements"));
            foreach (string[] args in new[] {
                new[] { "--createLibRepos", Path.Combine(f, "libraries"), "Part137Libs" },
                new[] { "--installLib", "--repos=Part137Libs", stBase },
                new[] { "--installLib", "--repos=Part137Libs", stElems },
                new[] { "--installDevice", Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml") },
                new[] { "--createVisuElemRepos", "Part137", Path.Combine(f, "elements") },
                new[] { "--installVisuElements", "Part137", "Part137Elems, 3.5.0.0 (ACME)", "Part137Elems, 3.5.0.0 (ACME)", "Part137", "VisuFbElemSimple" } })
            {
                Platform.Run run = Run(f, "PELTELOR.ElreVia.RepTool.exe", new[] { "--profile=Standard" }.Concat(args).ToArray());
                _out.WriteLine(string.Join(" ", args) + " " + w.Elapsed + " rc=" + run.ExitCode + " " + run.Output + run.Error);
            }
            string stScript = Path.Combine(f, "probe.py");
            File.WriteAllText(stScript,
                "import clr, System\nclr.AddReference('System.Drawing')\nimport System.Drawing\n" +
                "clr.AddReference('PELTELOR.ElreVia.VisualElemRepository')\n" +
                "from PELTELOR.ElreVia.VisualElemRepository.Profiles import VisualProfileManager\n" +
                "proj = projects.create(r'" + Path.Combine(f, "Visu.project") + "', True)\n" +
                "pm = clr.GetClrType(VisualProfileManager).GetField('s_Singleton', System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(None)\n" +
                "pm.ActiveProfile = [p for p in pm.AvailableProfiles if p.Name == 'Part137'][0]\n" +
                "f = System.Activator.CreateInstance(System.Type.GetType('PELTELOR.ElreVia.VisualElem.ElementCreation.VisualElemCreatorFactory, PELTELOR.ElreVia.VisualElem'))\n" +
                "c = f.CreateInstance('VisuFbElemSimple')\n" +
                "print('CREATOR ' + str(c))\n" +
                "try:\n    c.GetType().GetProperty('Position').SetValue(c, System.Drawing.Rectangle(20, 20, 100, 60), None)\nexcept Exception as ex:\n    print('RECTERR ' + str(ex))\n" +
                "try:\n    c.GetType().GetProperty('Color').SetValue(c, System.Drawing.Color.Red, None)\nexcept Exception as ex:\n    print('COLERR ' + str(ex))\n" +
                "try:\n    c.GetType().GetProperty('Text').SetValue(c, 'Hello', None)\nexcept Exception as ex:\n    print('TEXTERR ' + str(ex))\n" +
                "e = c.CreateVisualElement('Rect1')\n" +
                "print('CREATED ' + e.TypeName + ' tree=' + str(e.DescriptionTree))\n" +
                "r = System.Drawing.Rectangle()\n" +
                "rr = clr.Reference[System.Drawing.Rectangle]()\ne.GetRect(rr, False, False)\nprint('RECT ' + str(rr.Value))\n" +
                "for p in ['m_StaticPosition.iX','m_StaticColors.NormalColors.dwFillColor','m_StaticTexts.pstText']:\n" +
                "    m = e.GetVisualElemMember(p)\n" +
                "    print('MEMBER ' + p + ' ' + (str(m.Value) if m is not None else 'None'))\n" +
                "root = e.GetPropertyRootNode()\n" +
                "def walk(n, d):\n" +
                "    print('NODE ' + '  '*d + str(n.Item.Name if n.Item else None))\n" +
                "    for ch in (n.Children or []):\n" +
                "        walk(ch, d+1)\n" +
                "walk(root, 0)\n");
            Platform.Run program = Run(f, "ElreVia.exe", "--noUI", "--profile=Standard", "--runscript=" + stScript);
            _out.WriteLine("script " + w.Elapsed + " rc=" + program.ExitCode + "\n" + program.Output + program.Error);
            Assert.True(false, "probe");
        }
    }
}
