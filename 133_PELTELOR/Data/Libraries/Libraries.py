# The library that the symbol configuration's code calls (part 133; README, Start), not in the source: run in the program with
#   ElreVia.exe --noUI --profile=Standard --runscript=Data/Libraries/IecVarAccess.py
# it makes "IecVarAccess, 3.3.1.20 (System)" (namespace IecVarAccessLibrary), to which the symbol configuration's placeholder
# "IecVarAccess" resolves, from IecVarAccess.xml beside it: what the symbol configuration's build asks of the library, the
# define GVL_LibraryDefines.IECVARACCESS_VERSION_GE_3_1_3_0 (without it the build reports that the library 3.1.3.0 or later
# is needed). It installs the library into the system library repository and has the library profile import (part 112) add
# IecVarAccess.profile.xml to that repository's profile: the placeholder "IecVarAccess" resolves to this library (the Test PLC's
# target settings name no library for it).
# With the variables target (a folder) and name given to it (as the tests give them), it makes the library in that folder and
# installs it into a new library repository "<name>" there, with the profile.
import System
from System.Diagnostics import Process, ProcessStartInfo
from System.IO import Directory, Path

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


def make_library(folder, repository):
    """The library project IecVarAccess.library with the objects of IecVarAccess.xml, installed into the repository."""
    path = Path.Combine(folder, 'IecVarAccess.library')
    lib = projects.create(path, False)
    pi = lib.get_project_info()
    pi.title = 'IecVarAccess'
    pi.company = 'System'
    pi.version = System.Version('3.3.1.20')
    pi.default_namespace = 'IecVarAccessLibrary'
    lib.import_xml(Reporter(), Path.Combine(data, 'IecVarAccess.xml'))
    lib.save()
    lib.close()
    librarymanager.install_library(path, repository, True)
    info = ProcessStartInfo('mono', ' '.join('"' + a + '"' for a in (Path.Combine(bindir, 'PELTELOR.ElreVia.ImportLibraryProfile.exe'),
        repository.root_folder, Path.Combine(data, 'IecVarAccess.profile.xml'))))
    info.UseShellExecute = False
    info.RedirectStandardOutput = True
    p = Process.Start(info)
    p.StandardOutput.ReadToEnd()
    p.WaitForExit()
    if p.ExitCode != 0:
        raise Exception('ImportLibraryProfile ended with ' + str(p.ExitCode))


if target is not None:
    Directory.CreateDirectory(Path.Combine(target, 'libraries'))
    make_library(target, librarymanager.insert_repository(Path.Combine(target, 'libraries'), name, -1))
else:
    folder = Path.Combine(Path.GetTempPath(), 'IecVarAccess_' + System.Guid.NewGuid().ToString('N'))
    Directory.CreateDirectory(folder)
    try:
        make_library(folder, [r for r in librarymanager.repositories if r.name == 'System'][0])
    finally:
        Directory.Delete(folder, True)
    print('Installed IecVarAccess, 3.3.1.20 (System) into the system library repository')
