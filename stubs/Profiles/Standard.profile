# Profile "Standard": the plug-in assemblies that the program loads, one a line, from its folder.
# A line may give the plug-in's licence data after a '|', its fields separated by ';'.
PELTELOR.ElreVia.CodeMeter
PELTELOR.ElreVia.XmlArchive
PELTELOR.ElreVia.MessageStorage
Zallevia.Brandlabeling.About
PELTELOR.ElreVia.ScriptEngine
PELTELOR.ElreVia.OptionStorage
PELTELOR.ElreVia.ObjectManagerUtilities
PELTELOR.ElreVia.ObjectManager
PELTELOR.ElreVia.ObjectCommands
PELTELOR.ElreVia.DefaultNavigators
PELTELOR.ElreVia.ScriptDriverSystem
PELTELOR.ElreVia.ScriptDriverProjects
PELTELOR.ElreVia.MessageView
PELTELOR.ElreVia.EditCommands
PELTELOR.ElreVia.NavigatorControl
