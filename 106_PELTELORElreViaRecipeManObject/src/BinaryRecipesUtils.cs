/*
 * Determines the byte order of binary recipe files from the code generator of the application's
 * reference compile context: Motorola when its flag is set, Intel otherwise. It throws
 * RecipesFileException when the language model manager lacks ILanguageModelManager2, when no
 * reference context exists for the application, or when that context has no code generator.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.RecipeManObject
{
    internal static class BinaryRecipesUtils
    {
        public static Core.LanguageModel.ByteOrder GetByteOrderCheckForReferenceInfo(Guid gdApplication)
        {
            Core.LanguageModel.ILanguageModelManager2 lm = SystemInstances.LanguageModelMgr as Core.LanguageModel.ILanguageModelManager2;
            if (lm == null)
                throw new RecipesFileException("Implementation of ILanguageModelManager2 necessary");


            // A null context means no reference information exists for this application, so the
            // binary format cannot be used.
            Core.LanguageModel.ICompileContext context = lm.GetReferenceContextIfAvailable(gdApplication);

            if (context == null)
                throw new RecipesFileException(Strings.BinaryFileFormat_DownloadInformationRequired_Error);

            if (context.Codegenerator == null)
                throw new RecipesFileException("No codegenerator available");

            if (!context.Codegenerator.MotorolaByteOrder)
                return Core.LanguageModel.ByteOrder.IntelByteOrder;
            else
                return Core.LanguageModel.ByteOrder.MotorolaByteOrder;
        }
    }
}
