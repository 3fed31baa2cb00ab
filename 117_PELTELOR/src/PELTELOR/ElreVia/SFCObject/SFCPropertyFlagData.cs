using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Data for a build and flag option.
	/// </summary>
	[TypeGuid("{24565A38-6368-4874-AB9A-0EF7EC269521}")]
	[StorageVersion("3.3.0.0")]
	public class SFCPropertyFlagData : GenericObject2, ISFCPropertyFlagData
	{
		/// <summary>
		/// Use the flag value.
		/// </summary>
		[DefaultSerialization( "Use" )]
		[DefaultDuplication( DuplicationMethod.Shallow )]
		[StorageVersion("3.3.0.0")]
		bool 				_bUse;		

		/// <summary>
		/// Declare the flag in the source code.
		/// </summary>
		[DefaultSerialization( "Declare" )]
		[DefaultDuplication( DuplicationMethod.Shallow )]
		[StorageVersion("3.3.0.0")]
		bool 				_bDeclare;	
	
		#region ISFCPropertyFlagData Members

		public bool Use
		{
			get 
			{ 
				return _bUse; 
			}
			set 
			{ 
				_bUse = value; 
			}
		}

		public bool Declare
		{
			get 
			{ 
				return _bDeclare; 
			}
			set 
			{ 
				_bDeclare = value; 
			}
		}

		/// <summary>
		/// Copies both values. A null source throws NullReferenceException.
		/// </summary>
		public void AssignFrom( ISFCPropertyFlagData source )
		{
			Use	 	= source.Use;
			Declare	= source.Declare;
		}

		#endregion
	}
}
