/*
 * Wraps DefaultUniqueIdGenerator and implements IUniqueIdGenerator explicitly. Each interface
 * member forwards unchanged to the base method of the same name, so calls through the interface
 * and through the base class share one set of used ids.
 */
using System;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Zum Addressieren von lokalen Projekt-Elementen (die Unterobjekte müssen eindeutig in einem Projekt sein)
	/// </summary>
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
        public LocalUniqueIdGenerator()
            : base()
        {
        }

        #region IUniqueIdGenerator Members

        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Passes the flag through; the id returned is whatever the base generator yields next.
        /// </summary>
        long IUniqueIdGenerator.GetNext(bool bOpcBit)
        {
            return base.GetNext(bOpcBit);
        }

        void IUniqueIdGenerator.Use(long lId)
        {
            base.Use(lId);
        }

        System.Boolean IUniqueIdGenerator.IsUsed(long lId)
        {
            return base.IsUsed(lId);
        }

        void IUniqueIdGenerator.RestoreFromString(string strId)
        {
            base.RestoreFromString(strId);
        }

        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }

        #endregion
    }
}
