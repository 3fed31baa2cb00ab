// Part of the stand-in for the platform: the object manager's older form of SetObject, without the editor.
namespace PELTELOR.ElreVia.Core.Objects
{
    public static class ObjectManagerExtensions
    {
        public static void SetObject(this IObjectManager objectManager, IMetaObject metaObject, bool bCommit)
        {
            objectManager.SetObject(metaObject, bCommit, null);
        }
    }
}
