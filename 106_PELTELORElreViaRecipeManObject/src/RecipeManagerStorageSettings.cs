/*
 * Persists the storage configuration of a recipe manager: storage type, file extension, path,
 * token separator, column list and auto-save flag. The fields carry serialization and duplication
 * attributes so the framework stores and copies them under fixed keys. The constructor that takes
 * a recipe manager seeds every value from the target settings of its parent device, then lets OEM
 * customization values override single keys. The parameterless constructor leaves the string
 * settings null and the type as textual file.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.RecipeManObject
{
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{9AF4BEA6-FC90-45e0-8FD7-EB50506B56DA}")]
	public class RecipeManagerStorageSettings : GenericObject2, IRecipeManagerStorageSettings2
	{

		/// <summary>
		/// The enum is exposed as a uint under the key StorageType, so the serialized form is a
		/// plain number; StorageType below is the typed view of the same field.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("StorageType")]
		[DefaultDuplication(DuplicationMethod.SimpleCopy)]
		public uint StorageTypeSerializable
		{
			get { return (uint)_storageType; }
			set { _storageType = (RecipeManagerStorageType)value; }
		}
		RecipeManagerStorageType _storageType = RecipeManagerStorageType.TextualFile;

		
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FileExtension")]
		[DefaultDuplication(DuplicationMethod.SimpleCopy)]
		String _stExtension = null;


		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FilePath")]
		[DefaultDuplication(DuplicationMethod.SimpleCopy)]
		String _stPath = null;


		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("TokenSeparator")]
		[DefaultDuplication(DuplicationMethod.SimpleCopy)]
		String _stSeparator = null;
		
		[StorageVersion("3.3.0.0")]
	    [DefaultSerialization("ColumnList")]
	    [DefaultDuplication(DuplicationMethod.SimpleCopy)]
		String _stColumns = null;


		public RecipeManagerStorageSettings()
		{

		}

		public RecipeManagerStorageSettings(IRecipeManObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("IRecipeManObject");

			// Throws when the recipe manager has no parent device, because the target defaults are
			// looked up from that device's identification.
			IDeviceObject parentDev = Common.GetParentDevice(obj);
			if (parentDev == null)
				throw new ArgumentNullException("parentDev");

			RecipeManagerTargetsettings target = new RecipeManagerTargetsettings(parentDev.DeviceIdentification);
			
			// initialize with settings values from target settings
			_storageType = (RecipeManagerStorageType)target.StorageType;
			_stExtension = target.FileExtension;
			_stPath = target.FilePath;
			_stSeparator = target.TokenSeparator;
			_stColumns = target.ColumnList;
			_bAutoSaveRecipes = target.AutoSaveRecipes;

			// override with OEM values
			IEngine3 e3 = SystemInstances.Engine as IEngine3;

			if (e3 != null)
			{
				IOEMCustomization oem = e3.OEMCustomization;
			
				if (oem.HasValue("RecipeManager", "StorageType"))
					_storageType = (RecipeManagerStorageType)oem.GetIntValue("RecipeManager", "StorageType");
				if (oem.HasValue("RecipeManager", "FileExtension"))
					_stExtension = oem.GetStringValue("RecipeManager", "FileExtension");
				if (oem.HasValue("RecipeManager", "FilePath"))
					_stPath = oem.GetStringValue("RecipeManager", "FilePath");
				if (oem.HasValue("RecipeManager", "TokenSeparator"))
					_stSeparator = oem.GetStringValue("RecipeManager", "TokenSeparator");
				if (oem.HasValue("RecipeManager", "ColumnList"))
					_stColumns = oem.GetStringValue("RecipeManager", "ColumnList");
				if (oem.HasValue("RecipeManager", "AutoSaveRecipes"))
					_bAutoSaveRecipes = oem.GetBoolValue("RecipeManager", "AutoSaveRecipes");
			}
		}


		public RecipeManagerStorageType StorageType
		{
			get
			{ 
				return _storageType; 
			}
			set
			{
				_storageType = value;
			}
		}

		public String FileExtension
		{
			get
			{
				return _stExtension;
			}
			set
			{
				_stExtension = value;
			}
		}

		public String FilePath
		{
			get
			{
				return _stPath;
			}
			set
			{
				_stPath = value;
			}
		}
		
		public String TokenSeparator
		{
			get
			{
				return _stSeparator;
			}
			set
			{
				_stSeparator = value;
			}
		}

		public String ColumnList
		{
			get
			{
				return _stColumns;
			}
			set
			{
				_stColumns = value;
			}
		}

		/// <summary>
		/// Unlike the string settings, this field defaults to true, and it carries a later storage
		/// version than the other fields.
		/// </summary>
		[StorageVersion("3.3.0.20")]
		[DefaultSerialization("AutoSaveRecipes")]
		[DefaultDuplication(DuplicationMethod.SimpleCopy)]
		bool _bAutoSaveRecipes = true;

		public bool AutoSaveRecipes
		{
			get{return _bAutoSaveRecipes;}
			set{_bAutoSaveRecipes = value;}
		}
	}
}
