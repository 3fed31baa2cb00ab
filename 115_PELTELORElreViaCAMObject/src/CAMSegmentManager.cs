/*
 * Acts as a factory that builds CAM segments from stored prototypes. The constructor stores a line
 * segment and a CAMSegPoly5. SegmentTypes and Types list the prototypes' names and type codes in
 * that same order. Both CreateSegment overloads clone the first prototype that matches and move
 * the clone onto the given points.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;

namespace PELTELOR.ElreVia.CAMObject
{

	public class CAMSegmentManager : ICAMSegmentManager
	{
		private System.Collections.ArrayList _al;

		public CAMSegmentManager()
		{
			_al = new System.Collections.ArrayList();
			// These points only give the prototypes something to be built on. Every segment handed
			// out gets its own points through SetPoints.
			CAMPoint ps = new CAMPoint(0, 0, 0, 0, 0);
			CAMPoint pe = new CAMPoint(1, 1, 0, 0, 0);
			_al.Add(new CAMSegLine(ps, pe));
			_al.Add(new CAMSegPoly5(ps, pe));
		}

		public string[] SegmentTypes
		{
			get
			{
				string[] segs = new string[_al.Count];
				for (int i = 0; i < segs.Length; i++)
					segs[i] = ((ICAMSegment) _al[i]).SegmentType;
				return segs;
			}
		}

		public CAMSegmentType[] Types
		{
			get
			{
				CAMSegmentType[] segs = new CAMSegmentType[_al.Count];
				for (int i = 0; i < segs.Length; i++)
					segs[i] = ((ICAMSegment) _al[i]).Type;
				return segs;
			}
		}

		public ICAMSegment CreateSegment(CAMSegmentType cst, ICAMPoint start, ICAMPoint end)
		{
			for (int i = 0; i < _al.Count; i++)
			{
				ICAMSegment cs = (ICAMSegment) _al[i];
				if (cs.Type == cst)
				{
					ICAMSegment csNew = (ICAMSegment) cs.Clone();
					csNew.SetPoints(start, end);
					return csNew;
				}
			}
			// Null comes back when no stored prototype has the requested type code.
			return null;
		}

		/// <summary>
		/// The match is by the SegmentType string, such as "Line", compared exactly. Null is
		/// returned when no prototype matches.
		/// </summary>
		public ICAMSegment CreateSegment(string cst, ICAMPoint start, ICAMPoint end)
		{
			ICAMSegment csRet = null;
			foreach (object t in _al)
			{
				ICAMSegment cs = (ICAMSegment) t;
				if (cs.SegmentType == cst)
				{
					csRet = (ICAMSegment) cs.Clone();
					csRet.SetPoints(start, end);
					break;
				}
			}
			return csRet;
		}
	}
}
