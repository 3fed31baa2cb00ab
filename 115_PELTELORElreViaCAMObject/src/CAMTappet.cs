/*
 * Holds one tappet: a position X and the two actions taken when that position is passed in the
 * positive or the negative direction. The attributes serialize all three fields and duplicate the
 * position by value and the actions by cloning. The explicit constructor and Clone also clone both
 * actions, so a copy shares no action objects with its source. The property setters, by contrast,
 * store the given action object itself.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;							// For cloning
using PELTELOR.ElreVia.Core.Components;				// For standard delegates

namespace PELTELOR.ElreVia.CAMObject
{
	[TypeGuid("{FBD51B6B-9635-464d-BC11-0F5ED14D3246}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	public class CAMTappet : GenericObject2, ICAMTappet
	{
		[DefaultSerializationAttribute("x")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double		_x;
		[DefaultSerializationAttribute("PositivePass")]
		[DefaultDuplication(DuplicationMethod.CLONE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected CAMTappetAction	_PosPass;
		[DefaultSerializationAttribute("NegativePass")]
		[DefaultDuplication(DuplicationMethod.CLONE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected CAMTappetAction	_NegPass;

		public CAMTappet()
		{
			_x		= 0;
			_PosPass = new CAMTappetAction();
			// By default the tappet passes in the positive direction (CAMTappetAction defaults to
			// Pass) and releases in the negative one.
			_NegPass = new CAMTappetAction(CAMTappetActionType.Release);
		}

		public CAMTappet(double x, CAMTappetAction PosPass, CAMTappetAction NegPass)
		{
			_x			= x;
			// Both action arguments must be non-null, because Clone is called on each of them.
			_PosPass	= (CAMTappetAction)PosPass.Clone();
			_NegPass	= (CAMTappetAction)NegPass.Clone();
		}

		public double X
		{
			get{return _x;}
			set{_x = value;}
		}

		public ICAMTappetAction PositivePass
		{
			get{return _PosPass;}
			// The setter casts to CAMTappetAction, so another ICAMTappetAction implementation
			// throws InvalidCastException here.
			set{_PosPass = (CAMTappetAction)value;}
		}

		public ICAMTappetAction NegativePass
		{
			get{return _NegPass;}
			set{_NegPass = (CAMTappetAction)value;}
		}

		#region Comparison
		public override bool Equals(object obj)	
		{
			if(!(obj is ICAMTappet))
			{
				return false;
			}
			CAMTappet ct= (CAMTappet) obj;
			// Two tappets are equal when their positions match and their actions are equal in both
			// directions.
			return (this._x == ct._x) && (
				this._PosPass.Equals(ct._PosPass)) && (
				this._NegPass.Equals(ct._NegPass));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		#endregion

		#region Clone
		public override object Clone()
		{		
			// Clone goes through the explicit constructor, so the copy gets its own clones of both
			// actions.
			return new CAMTappet(_x, _PosPass, _NegPass);
		}
		#endregion
	}
}
