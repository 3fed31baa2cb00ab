/*
 * Renders breakpoint state for display: painting the breakpoint marker, picking its image and
 * building the one-line description that shows its POU, position, instance, condition and
 * hit-count rule. Each lookup catches failures and falls back to "???", so the text can still be
 * built when an object or position cannot be resolved. MySourcePosition wraps a combined position
 * value and splits it back into position and offset through PositionHelper whenever either is
 * read.
 */
using System;
using System.Text;
using PELTELOR.ElreVia;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Has no state of its own; every member works only from the IBP it is given and from the
	/// global object and breakpoint managers.
	/// </summary>
	class BreakpointHelper : IBPHelper
	{
		#region IBPHelper Members

        public void PaintBreakpoint(IBP bp, Graphics g, Rectangle rect)
        {
            // An enabled breakpoint is drawn as a solid dark red disc, a disabled one as a light
            // gray disc; both get a dark red outline.
            if (bp.IsEnabled)
            {
                g.FillEllipse(Brushes.DarkRed, rect);
                g.DrawEllipse(Pens.DarkRed, rect);
            }
            else
            {
                g.FillEllipse(Brushes.LightGray, rect);
                g.DrawEllipse(Pens.DarkRed, rect);
            }

            if (bp is IBP3)
            {
                IBP3 bp3 = bp as IBP3;
                // The white cross marks a breakpoint that is not hit but has a condition or a
                // hit-count rule other than Always; plain IBP objects never get it.
                if (!bp.IsHit)
                {
                    if (!String.IsNullOrEmpty(bp3.Condition) || bp3.HitCountCondition != HitCountCondition.Always)
                    {
                        // draw a cross on the BP mark
                        int height = rect.Bottom - rect.Top;
                        // Both lines are centred using the rect's height, so the cross sits evenly
                        // only in a square rect. For example, with Left=0, Top=0 and a 12×12 rect,
                        // half is 6: the horizontal line runs from (2,6) to (11,6) and the
                        // vertical one from (6,2) to (6,11).
                        int half = height / 2;
                        Point horLeft = new Point(rect.Left + 2, rect.Top + half);
                        Point horRight = new Point(rect.Right - 1, rect.Top + half);
                        Point vertUp = new Point(rect.Left + half, rect.Top + 2);
                        Point vertDown = new Point(rect.Left + half, rect.Bottom - 1);

                        using (Pen cross = new Pen(Brushes.White, 3))
                        {
                            g.DrawLine(cross, horLeft, horRight);
                            g.DrawLine(cross, vertUp, vertDown);
                        }
                    }
                }
            }
        }

        public Image GetBreakpointImage(IBP bp)
        {
			return BPImages.GetImageForBreakpoint(bp);
        }

		public string GetInformation(IBP bp)
		{
			IBP3 bp3 = bp as IBP3;
			// Produces text such as "At PLC_PRG, <position>, <instance>, if "x>5" is TRUE,
			// <hit-count text>", where each optional part is added only when it is present.
			string stInfo = String.Format("At {0}, {1}", GetPOUName(bp), GetLocationText(bp));

			if (!String.IsNullOrEmpty(bp.InstancePath))
			{
				stInfo += ", " + bp.InstancePath;
			}

			// Stays true only when neither a condition nor a hit-count rule was added, and in that
			// case the localized "Always" is appended instead.
			bool bDefaultHitCount = true;
			if (bp3 != null && !String.IsNullOrEmpty(bp3.Condition))
			{
				stInfo += ", " + String.Format("if \"{0}\" is TRUE", bp3.Condition);
				bDefaultHitCount = false;
			}

			// Reads the hit-count rule from IBP itself, so unlike the condition it is shown for
			// breakpoints that do not implement IBP3.
			if (bp.HitCountCondition != HitCountCondition.Always)
			{
				stInfo += ", " + GetHitCountConditionText(bp);
				bDefaultHitCount = false;
			}

			if (bDefaultHitCount)
			{
				stInfo += ", " + PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Always");
			}

			return stInfo;
		}

		public string GetPOUName(IBP bp)
		{
			try
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(bp.ProjectHandle, bp.ObjectGuid);
				return stub.Name;
			}
			catch
			{
				// Any failure during the lookup, such as an unknown project handle or object,
				// returns the placeholder instead of an exception.
				return "???";
			}
		}

		public string GetLocationText(IBP bp)
		{
			string stText = "???";

			try
			{
				long nReturnPosition;
				int nUnmergedFlag;
				// When the object has an implicit return position that matches this breakpoint's
				// Position exactly, the location is shown as "RETURN" and the object's own
				// position text is never asked for.
				if (((IBPManager)Common.BPManager).GetImplicitReturnPosition(bp.ProjectHandle, bp.ObjectGuid, out nReturnPosition, out nUnmergedFlag) && nReturnPosition == bp.Position)
				{
					stText = "RETURN";
				}
				else
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(bp.ProjectHandle, bp.ObjectGuid);
					// The assert is active only in debug builds; in other builds a null object
					// throws and the catch below turns that into "???".
					System.Diagnostics.Debug.Assert(metaObject != null);
					stText = metaObject.Object.GetPositionText(bp.Position);
					if (stText == null)
					{
						stText = "???";
					}
				}
			}
			catch
			{
				stText = "???";
			}

			return stText;
		}

		public string GetHitCountConditionText(IBP bp)
		{
			switch (bp.HitCountCondition)
			{
				case HitCountCondition.Always:
					// The localized format strings take HitCount as {0}; for example, EqualTo with
					// HitCount 5 puts 5 into the "EqualTo" text.
					return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Always");
				case HitCountCondition.EqualTo:
					return String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EqualTo"), bp.HitCount);
				case HitCountCondition.MultipleOf:
					return String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MultipleOf"), bp.HitCount);
                case HitCountCondition.GreaterThanOrEqualTo:
                    return String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GreaterThanOrEqualTo"), bp.HitCount);
				default:
					// Any enum value not listed above falls back to the placeholder.
					return "???";
			}
		}
		#endregion
	}

	/// <summary>
	/// Presents a breakpoint's stored combined position value as an ISourcePosition.
	/// </summary>
	class MySourcePosition : PELTELOR.ElreVia.Core.LanguageModel.ISourcePosition
	{
		private int _nProjectHandle;
		private Guid _objectGuid;
		private long _nPosition;

		public MySourcePosition(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_nPosition = nPosition;
		}

		public short Length
		{
			get
			{
				// Always zero; this position has no length.
				return 0;
			}
		}

		public long Position
		{
			get
			{
				long nPosition;
				short nPositionOffset;
				// Recomputed on every read from the single stored value; PositionOffset performs
				// the same split.
				PositionHelper.SplitPosition(_nPosition, out nPosition, out nPositionOffset);
				return nPosition;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public short PositionOffset
		{
			get
			{
				long nPosition;
				short nPositionOffset;
				PositionHelper.SplitPosition(_nPosition, out nPosition, out nPositionOffset);
				return nPositionOffset;
			}
		}


		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}


		/// <summary>
		/// Return the position combination including <see cref="Position"/> and <see cref="PositionOffset"/>.
		/// </summary>
		/// <returns>A combined long value conatining word and byte.</returns>
		public long PositionCombination
		{
			get
			{
				// Returns the stored value unchanged, so it round-trips the constructor's
				// nPosition exactly.
				return _nPosition;
			}
		}
	}
}
