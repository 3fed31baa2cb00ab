# Profile "Visual Styles Editor": the plug-in assemblies that the Visual Styles Editor (part 114) loads,
# one a line, from its folder (the stand-in's profile format, embedded in the program).
PELTELOR.ElreVia.OptionStorage
PELTELOR.ElreVia.VisualStyles
PELTELOR.ElreVia.VisualElemRepository
PELTELOR.ElreVia.XmlArchive
PELTELOR.ElreVia.MessageStorage
