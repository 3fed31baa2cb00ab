# The sample visual element library (README, Start): run in the program with
#   ElreVia.exe --noUI --profile=Standard --runscript=Data/VisualElements/SampleElements.py
# it makes the visual element base library "VisuElemBase, 3.5.0.0 (System)" and the element library
# "VisuSampleElems, 3.5.0.0 (Program)" from the PLCopen XML files beside it, installs both into the system
# library repository, then has the repository tool install the converter device and the elements
#   VisuFbElemSimple (the rectangle: position, fill and frame colours, text, animated colour variables),
#   VisuFbElemTextfield (a static text), VisuFbFrame (a frame) and VisuFbElemLine (a line)
# into the system location of the visual element repository, profile "Samples", whose main library is the visualization
# library "VisuElems, 3.5.4.0 (System)" (VisuElems.xml, namespace VisuElems): a stand-in of the names that the code of
# visualizations and of the Visualization Manager calls (the version constants, the manager, element and visualization
# interfaces, memory, settings and style blocks, the helper functions, the visualization task's Visu_Prg; no renderer), which
# a visualization added to an application references through the profile (placeholder VisuElems).
# With the variables target (a folder) and name given to it (as the tests give them), it makes the libraries
# in that folder and installs them into a new library repository "<name>Libs" there; the elements are then
# installed by the caller.
import System
from System.Diagnostics import Process, ProcessStartInfo
from System.IO import Directory, Path

BASE_LIBRARY = 'VisuElemBase, 3.5.0.0 (System)'
ELEMENT_LIBRARY = 'VisuSampleElems, 3.5.0.0 (Program)'
VISU_LIBRARY = 'VisuElems, 3.5.4.0 (System)'
ELEMENTS = 'VisuFbElemSimple,VisuFbElemTextfield,VisuFbFrame,VisuFbElemLine'
data = Path.GetDirectoryName(Path.GetFullPath(__file__))
bindir = Path.GetDirectoryName(Path.GetDirectoryName(data))
try:
    target
except NameError:
    target = None


class Reporter(ImportReporter):
    def error(self, msg): raise Exception('import error: ' + msg)
    def warning(self, msg): print('import warning: ' + msg)
    def resolve_conflict(self, obj): return ConflictResolve.Copy
    def added(self, obj): pass
    def replaced(self, obj): pass
    def skipped(self, name): pass
    @property
    def aborting(self): return False


def make_library(folder, title, company, repository, version='3.5.0.0'):
    """The library project (of the version) with the objects of <title>.xml, installed into the repository."""
    path = Path.Combine(folder, title + '.library')
    lib = projects.create(path, False)
    pi = lib.get_project_info()
    pi.title = title
    pi.company = company
    pi.version = System.Version(version)
    if title != 'VisuElemBase':
        pi.values['VisuBaseLibrariesAsUsed'] = ''
    if title == 'VisuSampleElems':
        pi.values['VisuDoIecCodeConversion'] = True
        lib.get_library_manager().add_library(BASE_LIBRARY)
    lib.import_xml(Reporter(), Path.Combine(data, title + '.xml'))
    lib.save()
    lib.close()
    librarymanager.install_library(path, repository, True)


def reptool(*args):
    info = ProcessStartInfo('mono', ' '.join('"' + a + '"' for a in (Path.Combine(bindir, 'PELTELOR.ElreVia.RepTool.exe'), '--profile=Standard') + args))
    info.UseShellExecute = False
    info.WorkingDirectory = bindir
    p = Process.Start(info)
    p.WaitForExit()
    if p.ExitCode != 0:
        raise Exception('RepTool ' + ' '.join(args) + ' ended with ' + str(p.ExitCode))


if target is not None:
    Directory.CreateDirectory(Path.Combine(target, 'libraries'))
    repository = librarymanager.insert_repository(Path.Combine(target, 'libraries'), name + 'Libs', -1)
    make_library(target, 'VisuElemBase', 'System', repository)
    make_library(target, 'VisuElems', 'System', repository, '3.5.4.0')
    make_library(target, 'VisuSampleElems', 'Program', repository)
else:
    repository = [r for r in librarymanager.repositories if r.name == 'System'][0]
    folder = Path.Combine(Path.GetTempPath(), 'SampleElements_' + System.Guid.NewGuid().ToString('N'))
    Directory.CreateDirectory(folder)
    try:
        make_library(folder, 'VisuElemBase', 'System', repository)
        make_library(folder, 'VisuElems', 'System', repository, '3.5.4.0')
        make_library(folder, 'VisuSampleElems', 'Program', repository)
    finally:
        Directory.Delete(folder, True)
    reptool('--installDevice', Path.Combine(bindir, 'Data', 'Devices', 'ConverterDevice.devdesc.xml'))
    reptool('--installVisuElements', 'System', ELEMENT_LIBRARY, VISU_LIBRARY, 'Samples', ELEMENTS)
    print('Installed ' + ELEMENTS + ' of ' + ELEMENT_LIBRARY + ' into the system location, profile Samples')
