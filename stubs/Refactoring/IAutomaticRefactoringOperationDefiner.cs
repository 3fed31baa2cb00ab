// Part of the stand-in for the platform: a plug-in's definitions of automatic refactoring contexts and
// operations, and which operation is available in which context (PELTELOR.ElreVia.Refactoring).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Refactoring
{
    public interface IAutomaticRefactoringOperationDefiner
    {
        IEnumerable<KeyValuePair<Guid, string>> DefinedContexts { get; }
        IEnumerable<KeyValuePair<Guid, string>> DefinedOperations { get; }
        IEnumerable<KeyValuePair<Guid, Guid>> AvailableOperations { get; }
    }
}
