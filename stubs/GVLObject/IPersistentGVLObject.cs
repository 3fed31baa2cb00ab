// Part of the stand-in for the platform: a persistent variable list (implemented by part 109's VarPersistentObject).
namespace PELTELOR.ElreVia.GVLObject
{
    public interface IPersistentGVLObject : IGVLObject
    {
    }

    public interface IPersistentGVLObject2 : IPersistentGVLObject
    {
        /// <summary>Drops the declarations of the list.</summary>
        void CleanList();

        /// <summary>Copies the online values into the list: -1 on an error, 1 where cancelled.</summary>
        int SaveActualValues();

        /// <summary>Writes the saved values to the controller; false on an error.</summary>
        bool RestoreValues();

        /// <summary>The target keeps the list's layout (extended persistent variables).</summary>
        bool ExtendedPersistent();
    }
}
