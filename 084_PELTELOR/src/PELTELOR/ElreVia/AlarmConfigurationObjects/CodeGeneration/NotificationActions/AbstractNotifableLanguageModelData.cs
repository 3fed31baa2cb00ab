/*
 * Persistent data object that creates two identifiers with Guid.NewGuid when it is constructed and
 * exposes them read-only. The attributes mark both identifiers for serialization under fixed keys
 * and for deep duplication.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions
{
    [TypeGuid("{68C0CF7E-4411-4767-85B7-183E72530D00}")]
	[StorageVersion("3.4.3.0")]
    internal sealed class AbstractNotifableLanguageModelData : GenericObject2
    {
		[StorageVersion("3.4.3.0")]
		[DefaultSerialization ("FbInstanceGuid"), DefaultDuplication(DuplicationMethod.Deep)]
		private Guid _fbInstanceGuid = Guid.NewGuid();

		/// <summary>
		/// The storage key is ExecuteGuid rather than a name derived from the field, so the key and
		/// the field name differ.
		/// </summary>
		[StorageVersion("3.4.3.0")]
		[DefaultSerialization("ExecuteGuid"), DefaultDuplication(DuplicationMethod.Deep)]
		private Guid _methodExecuteGuid = Guid.NewGuid();

        internal Guid FbInstanceGuid
        {
            get { return _fbInstanceGuid; }
        }


        internal Guid MethodExecuteGuid
        {
            get { return _methodExecuteGuid; }
        }
    }
}
