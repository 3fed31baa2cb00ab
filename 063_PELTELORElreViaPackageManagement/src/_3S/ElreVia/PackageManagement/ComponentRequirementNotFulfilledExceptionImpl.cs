/*
 * Carries the install context and the numbers of two components, the one deselected and the one
 * named as requiring it, for an unmet component requirement. The constructor rejects a null
 * context and stores the three values, which the overriding properties return unchanged, while
 * Message resolves both numbers to components only when it is read.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal class ComponentRequirementNotFulfilledExceptionImpl : ComponentRequirementNotFulfilledException
    {

        private PackageInstallationContext _context;
        private int _nDeselected;
        private int _nRequiredBy;

        internal ComponentRequirementNotFulfilledExceptionImpl(PackageInstallationContext context, int nDeselected, int nRequiredBy)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
            _nDeselected = nDeselected;
            _nRequiredBy = nRequiredBy;
        }

        public override IPackageInstallationContext Context
        {
            get { return _context; }
        }

        public override int Deselected
        {
            get { return _nDeselected; }
        }

        public override int RequiredBy
        {
            get { return _nRequiredBy; }
        }

        public override string Message
        {
            get
            {
                // Both numbers are looked up in the context's package on every read of Message,
                // and the components' localized names fill the first and second placeholders of
                // the resource template, in that order.
                IComponent deselected = _context.Package.FindComponent(_nDeselected);
                IComponent requiredBy = _context.Package.FindComponent(_nRequiredBy);
                return string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.RequirementNotFulfilled,
                    deselected.Name.LocalizedString, requiredBy.Name.LocalizedString);
            }
        }

    }
}
