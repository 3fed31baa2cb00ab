// Part of the stand-in for the platform: the interfaces a function block implements, the names of its
// IMPLEMENTS list looked up in the context that holds the signature.
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public ISignature[] GetInterfaceSignatures(ISignature2 signature)
        {
            List<ISignature2> interfaces = new List<ISignature2>();
            if (signature == null || signature.InterfaceExpressions == null)
                return interfaces.ToArray();
            // A library's signature is in the context of its library, any other in that of its application.
            IPreCompileContext context = LibraryContexts.FirstOrDefault(c => c.GetSignature(signature.ObjectGuid) != null);
            if (context == null && FindSignature(signature.ObjectGuid, out context) == null)
                return interfaces.ToArray();
            foreach (IExpression name in signature.InterfaceExpressions)
            {
                ISignature2 found = context.GetSignature(name.ToString()) as ISignature2;
                if (found != null)
                    interfaces.Add(found);
            }
            return interfaces.ToArray();
        }
    }
}
