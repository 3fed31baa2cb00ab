/*
 * Keeps an ID and a list of tappets. InsertTappet places each new tappet so the list stays sorted
 * by X. ModifyTappet, however, replaces an entry in place without checking that order. Lookups and
 * deletions by object go through Equals, which compares tappets by value, so they act on the first
 * equal tappet in the list. Two tracks are equal when their IDs match and their tappets are equal
 * in the same order.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;							// For cloning
using PELTELOR.ElreVia.Core.Components;				// For standard delegates
using System.Collections;

namespace PELTELOR.ElreVia.CAMObject
{
	[TypeGuid("{67DE258B-9885-4c31-A492-832DE2BEDF9C}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	public class CAMTappetTrack : GenericObject2, ICAMTappetTrack
	{
		#region Attributes
		[DefaultSerializationAttribute("ID")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected int							_iID;
		[DefaultSerializationAttribute("Tappets")]
		[DefaultDuplication(DuplicationMethod.CLONE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected ArrayList						_Tappets;
		#endregion

		#region Constructors
		public CAMTappetTrack()
		{
			_iID		= 0;
			_Tappets	= new ArrayList();
		}

		public CAMTappetTrack(int iID)
		{
			_iID		= iID;
			_Tappets	= new ArrayList();
		}
		#endregion

		#region ICAMTappetTrack Members
		public int ID
		{
			get{return _iID;}
			set{_iID = value;}
		}

		public int NumberOfTappets
		{
			get{return _Tappets.Count;}
		}

		public int GetIndexOfTappet(ICAMTappet ct)
		{
			// Returns the index of the first tappet that equals ct, or -1 when none does.
			for (int i = 0; i < _Tappets.Count; ++i)
				if (_Tappets[i].Equals(ct))
					return i;
			return -1;
		}

		public bool ModifyTappet(int n, ICAMTappet tappet)
		{
			// Out-of-range indexes return false. The overload below therefore returns false when
			// tOrig is not found, since it passes -1.
			if (n < 0)
				return false;
			if (n >= NumberOfTappets)
				return false;
			// The given object itself is stored, not a copy.
			_Tappets[n] = tappet;
			return true;
		}

		public bool ModifyTappet(ICAMTappet tOrig, ICAMTappet tNew)
		{
			return ModifyTappet(GetIndexOfTappet(tOrig), tNew);
		}

		public ICAMTappet GetTappet(int n)
		{
			if (n < 0 || n >= _Tappets.Count)
				return null;
			else
				return (ICAMTappet)_Tappets[n];
		}

		// Get closest tappet to the camera angle x
		public ICAMTappet GetClosestTappet(double x)
		{
			// The search starts from a distance of 1e10, so an empty track returns null. Because
			// the comparison is strict, the earlier of two equally close tappets wins.
			double dist = 1.0e10;
			ICAMTappet next = null;
			foreach(ICAMTappet icm in _Tappets)
			{
				if (Math.Abs(icm.X - x) < dist)
				{
					dist = Math.Abs(icm.X - x);
					next = icm;
				}
			}
			return next;
		}

		public int InsertTappet(double x)
		{
			// This finds the first tappet with X greater than x, so the new one goes after any
			// that share its X. For example, X values 10, 20, 20, 30 with x = 20 give index 3.
			int i = 0;
			for(; i < _Tappets.Count; ++i)
			{
				ICAMTappet icm = (ICAMTappet)_Tappets[i];
				if (icm.X > x)
					break;
			}
			// The new tappet has the default actions: Pass when passed positively, Release when
			// passed negatively.
			ICAMTappet newTappet = new CAMTappet();
			newTappet.X = x;
			_Tappets.Insert(i, newTappet);
			return i;
		}

		public bool DeleteTappet(ICAMTappet ct)
		{
			// ArrayList.Remove matches by Equals and removes only the first match. Comparing the
			// counts tells whether anything was removed.
			int i = _Tappets.Count;
			_Tappets.Remove(ct);
			return (i != _Tappets.Count);
		}

		public bool DeleteTappet(int n)
		{
			// Removal is by value, so the first tappet equal to the one at n is removed, even if
			// it sits at a lower index.
			return DeleteTappet(GetTappet(n));
		}
		#endregion

		#region Comparison
		public override bool Equals(object obj)	
		{
			if (!(obj is CAMTappetTrack))
				return false;
			CAMTappetTrack	track	= (CAMTappetTrack) obj;
			return (this._iID == track._iID) && TappetsEqual(this._Tappets, track._Tappets);
		}

		private static bool TappetsEqual(ArrayList a, ArrayList b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; ++i)
				if (!Object.Equals(a[i], b[i]))
					return false;
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		#endregion
	}
}
