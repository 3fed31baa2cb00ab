# The sample J1939 database of the manager's database page (part 062, README: Start): run in the program with
#   ElreVia.exe --noUI --profile=Standard --runscript=Data/J1939/Sample.py
# it makes "<bin>/J1939 Databases/Sample.db" from Sample.sql beside it (an existing one is replaced). With the variable
# target (a file) given to it, as the test gives it, it makes that file instead.
import clr
clr.AddReference("Mono.Data.Sqlite")    # Mono's SQLite provider (scripts can't reference the program's assemblies)
from Mono.Data.Sqlite import SqliteConnection
from System.IO import Directory, File, Path

data = Path.GetDirectoryName(Path.GetFullPath(__file__))
try:
    target
except NameError:
    target = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(data)), "J1939 Databases", "Sample.db")
Directory.CreateDirectory(Path.GetDirectoryName(target))
if File.Exists(target):
    File.Delete(target)
db = SqliteConnection("Data Source=" + target)
db.Open()
try:
    command = db.CreateCommand()
    command.CommandText = File.ReadAllText(Path.Combine(data, "Sample.sql"))
    command.ExecuteNonQuery()
finally:
    db.Close()
print("J1939 database made: " + target)
