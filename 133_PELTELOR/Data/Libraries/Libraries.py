# The libraries that the parts' generated code calls (README, Start), not in the source, as small stand-ins: run in the
# program with
#   ElreVia.exe --noUI --profile=Standard --runscript=Data/Libraries/Libraries.py
# it makes each library of LIBRARIES from the PLCopen XML file <title>.xml beside it (the parts' Data/Libraries folders,
# copied to bin/Data/Libraries), installs it into the system library repository and has the library profile import
# (part 112) add <title>.profile.xml, where there is one, to that repository's profile:
# - "IecVarAccess, 3.3.1.20 (System)" (part 133, namespace IecVarAccessLibrary), to which the symbol configuration's
#   placeholder "IecVarAccess" resolves by its profile entry (the Test PLC's target settings name no library for it): the
#   define GVL_LibraryDefines.IECVARACCESS_VERSION_GE_3_1_3_0 (without it the build reports that the library 3.1.3.0 or
#   later is needed);
# - "IecSfc, 3.4.2.0 (System)" (part 117, the default of the SFC placeholder "IecSfc"): the step and action flags
#   SFCStepType (x, _x, t, _t) and SFCActionType (x, _x and AC, the action control block SFCActionControl of the
#   qualifiers, with its action RESET);
# - "Analyzation, 3.5.2.0 (System)" (part 117, the default of the placeholder "Analyzation"): the entry type
#   ExpressionResult and the constant TABLE_UPPER_BOUND of the SFC error analysis table;
# - "CDS_MemMan, 3.3.2.0 (PELTELOR - Smart Software Solutions GmbH)" (part 123, to which the system placeholder "CDS_MemMan"
#   of an application with dynamic memory resolves by its profile entry): empty, as the generated code calls none of its
#   members, so there is no CDS_MemMan.xml;
# - "Recipe Management, 3.3.1.0 (System)" (part 106, the default of the recipe manager's placeholder "RecipeManagement",
#   namespace Recipe_Management): the recipe manager, definition, selection, factory and recipe interfaces, the blocks
#   that the recipe manager's code instantiates and calls (RecipeManager, RecipeDefinition, TxtManyFilesPersistantRecipeHelper,
#   Visu_RecipeCommands), the description types, RecipePStrnCpy and the version constants; it keeps recipes in memory.
# - "AlarmManager, 3.4.2.0 (System)" (part 084, the default of the alarm configuration's placeholder "AlarmManager"): the
#   base blocks that the alarm configuration's, groups', classes' and storage's code extends (StandardAlarmConfiguration,
#   AlarmGroup, AlarmClass, DatabaseFileAlarmStorage), the interfaces that it implements, the Alarm and its observation
#   ExpressionObservationType, the enumerations and types it names, the handler AlarmGlobals.g_AlarmHandler with which a
#   configuration registers and Alarm_Prg of the AlarmManagerTask, which has the registered alarms evaluated; no storage,
#   no notification (the system libraries SysMem, SysTypes, SysProcess, that code names after AlarmManager., are left out).
# - "Data Server, 3.4.1.0 (System)" (part 005, to which the data server's placeholder "DataServer" resolves by its profile
#   entry, namespace Data_Server): DataServer_PRG of the DataServerTask with __DSToCall (without it the build reports
#   "Data Server library is missing..."), the data server DataServerImpl with its sources, the interfaces IDataServer2 and IGeneric,
#   DataServer_FBFrameManager, the data source DataSource and the version constants __DATASERVER_VERSION_... of
#   GVL_DataServer and the tags DriverInitConstants of a driver's init structure; no communication (the tree nodes of
#   SymbolicVarsBase are left out).
# - "Standard Monitoring Data Server Driver, 3.3.0.0 (System)" (part 005, to which the placeholder
#   "StandardMonitoringDataServer" that a data source puts into its application resolves by its profile entry, namespace
#   Standard_Monitoring_Data_Server_Driver): the driver DSD_StandardMonitoring of a data source that reads a device by its
#   addresses, its init structures DSD_StandardMonitoringInit3 and 4 with their types, Guid, DriverInitInfo and the version
#   constants DSD_STANDARDMONITORING_VERSION_ATLEAST_... (without them the build reports 'Open file failed: "{0}" is an
#   unsupported version..'); no communication.
# With the variables target (a folder) and name given to it (as the tests give them), it makes the libraries in that
# folder and installs them into a new library repository "<name>" there, with the profiles.
import System
from System.Diagnostics import Process, ProcessStartInfo
from System.IO import Directory, File, Path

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


# title, company, version, default namespace
LIBRARIES = [('IecVarAccess', 'System', '3.3.1.20', 'IecVarAccessLibrary'),
             ('IecSfc', 'System', '3.4.2.0', 'IecSfc'),
             ('Analyzation', 'System', '3.5.2.0', 'Analyzation'),
             ('CDS_MemMan', 'PELTELOR - Smart Software Solutions GmbH', '3.3.2.0', 'CDS_MemMan'),
             ('Recipe Management', 'System', '3.3.1.0', 'Recipe_Management'),
             ('AlarmManager', 'System', '3.4.2.0', 'AlarmManager'),
             ('Data Server', 'System', '3.4.1.0', 'Data_Server'),
             ('Standard Monitoring Data Server Driver', 'System', '3.3.0.0', 'Standard_Monitoring_Data_Server_Driver')]


def make_library(folder, repository, title, company, version, namespace):
    """The library project <title>.library with the objects of <title>.xml, installed into the repository with its profile."""
    path = Path.Combine(folder, title + '.library')
    lib = projects.create(path, False)
    pi = lib.get_project_info()
    pi.title = title
    pi.company = company
    pi.version = System.Version(version)
    pi.default_namespace = namespace
    if File.Exists(Path.Combine(data, title + '.xml')):
        lib.import_xml(Reporter(), Path.Combine(data, title + '.xml'))
    lib.save()
    lib.close()
    librarymanager.install_library(path, repository, True)
    profile = Path.Combine(data, title + '.profile.xml')
    if not File.Exists(profile):
        return
    info = ProcessStartInfo('mono', ' '.join('"' + a + '"' for a in (Path.Combine(bindir, 'PELTELOR.ElreVia.ImportLibraryProfile.exe'),
        repository.root_folder, profile)))
    info.UseShellExecute = False
    info.RedirectStandardOutput = True
    p = Process.Start(info)
    p.StandardOutput.ReadToEnd()
    p.WaitForExit()
    if p.ExitCode != 0:
        raise Exception('ImportLibraryProfile ended with ' + str(p.ExitCode))


if target is not None:
    Directory.CreateDirectory(Path.Combine(target, 'libraries'))
    repository = librarymanager.insert_repository(Path.Combine(target, 'libraries'), name, -1)
    for library in LIBRARIES:
        make_library(target, repository, *library)
else:
    folder = Path.Combine(Path.GetTempPath(), 'Libraries_' + System.Guid.NewGuid().ToString('N'))
    Directory.CreateDirectory(folder)
    try:
        for library in LIBRARIES:
            make_library(folder, [r for r in librarymanager.repositories if r.name == 'System'][0], *library)
            print('Installed %s, %s (%s) into the system library repository' % (library[0], library[2], library[1]))
    finally:
        Directory.Delete(folder, True)
