/*
 * Stores the action a tappet takes as the integer value of a CAMTappetActionType, serialized under
 * the name "Type". ActionType converts between the enum and that integer in both directions. Two
 * actions are equal when their stored integers match.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;							// For cloning
using PELTELOR.ElreVia.Core.Components;				// For standard delegates

namespace PELTELOR.ElreVia.CAMObject
{
	[TypeGuid("{11F0881C-B6C6-44b5-BA5B-24D4E91AF48A}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	public class CAMTappetAction : GenericObject2, ICAMTappetAction
	{
		[DefaultSerializationAttribute("Type")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected int		_ActionType;

		public CAMTappetAction()
		{
			// A new action passes by default.
			_ActionType = (int)CAMTappetActionType.Pass;
		}

		public CAMTappetAction(CAMTappetActionType ctat)
		{
			_ActionType = (int) ctat;
		}

		#region ICAMTappetAction Members
		public CAMTappetActionType ActionType
		{
			// Any stored integer casts back without error, even one that names no enum member.
			get{return (CAMTappetActionType)_ActionType;}
			set{_ActionType = (int) value;}
		}
		#endregion

		public override bool Equals(object obj)	
		{
			if (!(obj is CAMTappetAction))
				return false;
			CAMTappetAction	that	= (CAMTappetAction) obj;
			return (this._ActionType == that._ActionType);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
  }
}
