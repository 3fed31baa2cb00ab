/*
 * Represents the single alarm configuration under an application and produces its structured-text
 * language model. The three public language-model entry points differ only in what they pass: a
 * code-tables list, a prefix and application path, or DUT members. All of them build an
 * AlarmConfigurationSTCodeGenerator in DoGetLanguageModel. Persisted state is the language-model
 * GUID data plus the textual form of a child-element unique ID generator. That generator is handed
 * out through GetChildElementUniqueIdGenerator, not through the UniqueIdGenerator property.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [TypeGuid("{C0A56CE5-14A3-4757-AC56-3EAB44C974B3}")]
	[StorageVersion("3.4.3.0")]
	public partial class AlarmConfigurationObject : AlarmConfigurationChildObject,
		IAlarmConfigurationObject, ILanguageModelProvider3, ITextualDataSourceLanguageModelProvider,
		IUpdateableGuids
	{
		/// <summary>
		/// Serialized under the name LanguageModelData and duplicated as a dependent. UpdateGuids
		/// replaces this instance rather than mutating it.
		/// </summary>
		[DefaultSerialization("LanguageModelData")]
		[StorageVersion("3.4.3.0")]
		[DefaultDuplication(DuplicationMethod.Dependent)]
		private AlarmConfigurationLanguageModelData _alarmConfigurationLanguageModelData = new AlarmConfigurationLanguageModelData();

        /// <summary>
        /// Persists _idGen as a string under the name UniqueIdGenerator, and duplication of it is
        /// prohibited. Reads and writes go straight through to StoreToString and RestoreFromString.
        /// </summary>
        [DefaultSerialization("UniqueIdGenerator")]
        [DefaultDuplication(DuplicationMethod.Prohibited)]
        [StorageVersion("3.4.4.0")]
        private string UniqueIdGeneratorString
        {
            get { return _idGen.StoreToString(); }
            set { _idGen.RestoreFromString(value); }
        }

		private ChildElementUniqueIdGenerator _idGen = new ChildElementUniqueIdGenerator();

		#region IObject メンバ

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Any name passes this check; renaming itself is blocked by CanRename.
		/// </summary>
		public override bool CheckName(string stName)
		{
			return true;
		}

		public override bool CanRename
		{
			get { return false; }
		}

		/// <summary>
		/// Every position maps to the object's own name, so nPosition is never used.
		/// </summary>
		public override string GetPositionText(long nPosition)
		{
			return _metaObject.Name;
		}

		public override IEmbeddedObject[] EmbeddedObjects
		{
			get { return null; }
		}

		/// <summary>
		/// The object-level generator is null. IDs for child elements come from _idGen through
		/// GetChildElementUniqueIdGenerator.
		/// </summary>
		public override IUniqueIdGenerator UniqueIdGenerator
		{
			get { return null; }
		}

		public override bool AcceptsParentObject(IObject parentObject)
		{
			return AlarmConfigurationCommon.AcceptsParentObject(parentObject);
		}

		public override bool AcceptsChildObject(Type childObjectType)
		{
			// A second IDatabaseFileAlarmStorageObject is refused by counting existing children of
			// that type. Every other child type is accepted here.
			if (typeof(IDatabaseFileAlarmStorageObject).IsAssignableFrom(childObjectType))
			{
				// only one alarm storage is allowed
				Int32 iStorageCount = AlarmCommon.ObjectManagerUtilities.
					GetChildObjectCount(this, typeof(IDatabaseFileAlarmStorageObject));
				return (0 == iStorageCount);
			}

			return true;
		}

		#endregion

		#region ILanguageModelProvider 

		public string GetLanguageModel2(out List<List<string>> codeTables)
		{
			// A new list is made on each call, so the caller receives only the tables produced by
			// this generation.
			codeTables = new List<List<string>>();
			return DoGetLanguageModel(codeTables, null, null, null);
		}

		public bool NeedsContextForLanguageModelProvision
		{
			get { return false; }
		}

		public string GetLanguageModel()
		{
			return DoGetLanguageModel(null, null, null, null);
		}
		#endregion
		#region IUpdateableGuids メンバ

		public void UpdateGuids()
		{
			// Replaces the whole data object, instead of updating its GUIDs in place as
			// AlarmClassObject does.
			_alarmConfigurationLanguageModelData = new AlarmConfigurationLanguageModelData();
		}

		#endregion
		#region ITextualDataSourceLanguageModelProvider メンバ

		public string GetLanguageModel(string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers)
		{
			return DoGetLanguageModel(null, stPrefix, stAppPath, dutMembers);
		}
		#endregion
		/// <summary>
		/// A null argument stands for a part that the calling entry point does not supply.
		/// </summary>
		private string DoGetLanguageModel(List<List<string>> codeTables, string stPrefix, string stAppPath,
			ICollection<IDutEntryMember> dutMembers)
		{
			AlarmConfigurationSTCodeGenerator stGenerator = new AlarmConfigurationSTCodeGenerator(
					this, stPrefix, stAppPath, dutMembers);
			return stGenerator.GetLanguageModel(codeTables);
		}

		#region helper members
		internal AlarmConfigurationLanguageModelData LanguageModelData
		{
			get { return _alarmConfigurationLanguageModelData; }
		}

		internal string MessageGuidPragma
		{
			get
			{
				// Falls back to the empty GUID when no meta object is attached. The text ends with
				// a line feed, so whatever follows starts on a new line.
				Guid guidMessage = Guid.Empty;

				if (_metaObject != null)
				{
					guidMessage = _metaObject.ObjectGuid;
				}

				return "{nobp}" + "{messageguid '" + guidMessage.ToString() + "'}\n";
			}
		}

		/// <summary>
		/// Exposes DefaultUniqueIdGenerator's methods through explicit IUniqueIdGenerator
		/// implementations, each of which forwards to the base method unchanged.
		/// </summary>
		private class ChildElementUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
		{
			#region IUniqueIdGenerator

			void IUniqueIdGenerator.Reset()
			{
				base.Reset();
			}

			long IUniqueIdGenerator.GetNext(bool bAssumeNew)
			{
				return base.GetNext(bAssumeNew);
			}

			void IUniqueIdGenerator.Use(long uniqueId)
			{
				base.Use(uniqueId);
			}

			bool IUniqueIdGenerator.IsUsed(long uniqueId)
			{
				return base.IsUsed(uniqueId);
			}

			void IUniqueIdGenerator.RestoreFromString(string stUniqueIdGeneratorString)
			{
				base.RestoreFromString(stUniqueIdGeneratorString);
			}

			string IUniqueIdGenerator.StoreToString()
			{
				return base.StoreToString();
			}

			#endregion
		}

		internal IUniqueIdGenerator GetChildElementUniqueIdGenerator()
		{
			return _idGen;
		}
		#endregion
	}
}
