/*
 * Declares the handler signature for events that carry FileEventArgs.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	public delegate void FileOperationEventHandler(object sender, FileEventArgs e);
}
