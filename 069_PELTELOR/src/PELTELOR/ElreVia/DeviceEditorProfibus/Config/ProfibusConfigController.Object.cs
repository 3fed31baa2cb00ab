using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
	/// <summary>
	/// The object side that the language model manager asks of a provider: the controller is a
	/// system service, no object of a project, so it has no meta object, name or stored values.
	/// </summary>
	public partial class ProfibusConfigController
	{
		IMetaObject IObject.MetaObject { get; set; }

		int IObject.CheckRelationships(IObject parentObject, IObject[] childObjects) { return 0; }

		bool IObject.CanRename { get { return false; } }

		bool IObject.CheckName(string stName) { return false; }

		bool IObject.AcceptsParentObject(IObject parentObject) { return false; }

		bool IObject.AcceptsChildObject(Type childObjectType) { return false; }

		Guid IObject.Namespace { get { return Guid.Empty; } }

		void IObject.HandleRenamed() { }

		string IObject.GetPositionText(long nPosition) { return string.Empty; }

		string IObject.GetContentString(ref long nPosition, ref int nLength, bool bWord) { return string.Empty; }

		IEmbeddedObject[] IObject.EmbeddedObjects { get { return new IEmbeddedObject[0]; } }

		IUniqueIdGenerator IObject.UniqueIdGenerator { get { return null; } }

		string[] IArchivable.SerializableValueNames { get { return new string[0]; } }

		object IArchivable.GetSerializableValue(string stValueName) { return null; }

		void IArchivable.SetSerializableValue(string stValueName, object value) { }

		void IArchivable.BeforeSerialize() { }

		void IArchivable.AfterDeserialize() { }

		object ICloneable.Clone() { return this; }
	}
}
