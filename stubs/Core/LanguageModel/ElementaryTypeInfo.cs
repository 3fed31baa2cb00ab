// Part of the stand-in for the platform: the compiler's type information (ILanguageModelManager3.TypeInfo):
// the sizes in bytes of the elementary types, as the stand-in code adapter counts them, and their kinds.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class ElementaryTypeInfo : ITypeInfo3
    {
        /// <summary>0 for a type class that isn't elementary.</summary>
        public int GetSize(TypeClass typeClass, IScope scope)
        {
            return CodeAdapter.TypeSize(typeClass);
        }

        public bool IsBoolean(TypeClass typeClass)
        {
            return typeClass == TypeClass.Bool || typeClass == TypeClass.Bit;
        }

        public bool IsReal(TypeClass typeClass)
        {
            return typeClass == TypeClass.Real || typeClass == TypeClass.LReal;
        }

        public bool IsString(TypeClass typeClass)
        {
            return typeClass == TypeClass.String || typeClass == TypeClass.WString;
        }

        public bool IsSigned(TypeClass typeClass)
        {
            return typeClass == TypeClass.SInt || typeClass == TypeClass.Int || typeClass == TypeClass.DInt || typeClass == TypeClass.LInt;
        }

        public bool IsNumber(TypeClass typeClass)
        {
            return IsInteger(typeClass) || IsReal(typeClass);
        }

        public bool IsInteger(TypeClass typeClass)
        {
            switch (typeClass)
            {
                case TypeClass.Byte: case TypeClass.Word: case TypeClass.DWord: case TypeClass.LWord:
                case TypeClass.SInt: case TypeClass.Int: case TypeClass.DInt: case TypeClass.LInt:
                case TypeClass.USInt: case TypeClass.UInt: case TypeClass.UDInt: case TypeClass.ULInt:
                    return true;
            }
            return false;
        }
    }
}
