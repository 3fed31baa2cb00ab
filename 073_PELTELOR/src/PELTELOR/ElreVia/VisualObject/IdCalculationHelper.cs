/*
 * Hands out numeric IDs from a fixed block derived from a bit mask and a start offset. The
 * constructor turns the run of set bits in the mask into a lowest ID, an upper bound and a step.
 * NextId then walks upward from the lowest ID by that step. The five fields are persisted through
 * their serialization attributes. The parameterless constructor leaves them zero until they are
 * restored or set through the internal properties.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
	internal class IdsExceededException : Exception
	{
		public IdsExceededException()
		{
		}
	}

	[StorageVersion("3.4.0.0")]
	[TypeGuid("{2E25EBE8-BD76-4922-82A8-9E4B7CA5F741}")]
	public class IdCalculationHelper : GenericObject2
	{
		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("IdMin")]
		private long _lIdMin;

		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("IdMax")]
		private long _lIdMax;

		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("Id")]
		private long _lIdNext;

		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("IdMask")]
		private long _lRangeMask;

		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("IdStep")]
		private long _lIdStep;

		public IdCalculationHelper(long lStart, long lMask)
		{
			long lRangeStart, lRangeEnd;
			// Example: mask 0x0F00 with start 0x10000 gives range bounds 256 and 4095, so IDs
			// start at 0x10100, rise in steps of 256 and are bounded by 0x10FFF.
			FindRangeBounds(lMask, out lRangeStart, out lRangeEnd);
			_lRangeMask = lMask + lStart;
			_lIdNext = _lIdMin = lStart + lRangeStart;
			_lIdMax = lStart + lRangeEnd;
			_lIdStep = lRangeStart;
		}

		public IdCalculationHelper()
		{
		}

		public bool IsValidId(long lId)
		{
			return lId >= _lIdMin && lId <= _lIdMax;
		}

		public long NextId()
		{
			// All-zero fields, as left by the parameterless constructor, fail here instead of
			// returning zero on every call.
			if(_lIdMin == _lIdMax || _lIdMin == 0 || _lIdMax == 0 || _lIdStep == 0)
				throw new InvalidOperationException("The ID-Range is not initialized correctly");

			long lId = _lIdNext;
			// An ID equal to the upper bound is never handed out, because the counter is compared
			// before it is advanced.
			if(lId >= _lIdMax)
				throw new IdsExceededException();

			_lIdNext += _lIdStep;
			return lId;
		}

		internal long IdMin
		{
			get { return _lIdMin; }
			set { _lIdMin = value; }
		}

		internal long IdMax
		{
			get { return _lIdMax; }
			set { _lIdMax = value; }
		}

		internal long IdStep
		{
			get { return _lIdStep; }
			set { _lIdStep = value; }
		}

		internal long IdNext
		{
			get { return _lIdNext; }
			set { _lIdNext = value; }
		}

		internal long RangeMask
		{
			get { return _lRangeMask; }
			set { _lRangeMask = value; }
		}

		private void FindRangeBounds(long lRange, out long lRangeStart, out long lRangeEnd)
		{
			int nBit = 0;
			// skip the trailing zero bits of the mask
			while(lRange != 0 && (lRange & 1) == 0)
			{
				lRange >>= 1;
				nBit++;
			}
			// The lowest set bit of the mask becomes both the first offset and the step; a zero
			// mask gives 1 here and an end of 0.
			lRangeStart = 1L << nBit;
			// count the set bits of the mask
			while(lRange != 0 && (lRange & 1) != 0)
			{
				lRange >>= 1;
				nBit++;
			}
			lRangeEnd = (1L << nBit) - 1;
		}
	}
}
