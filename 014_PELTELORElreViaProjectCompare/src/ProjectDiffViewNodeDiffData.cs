/*
 * Holds, in readonly fields, a status cell's four icons from column 1 together with the diff and
 * accept states. The array is copied, so later changes to the caller's array do not show up here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.ProjectCompare
{
	class ProjectDiffViewNodeDiffData
	{
		internal ProjectDiffViewNodeDiffData(Image[] images, DiffState diffState, AcceptState acceptState)
		{
			Images = new Image[images.Length];
			images.CopyTo(Images, 0);
			DiffState = diffState;
			AcceptState = acceptState;
		}

		internal readonly Image[] Images;
		internal readonly DiffState DiffState;
		internal readonly AcceptState AcceptState;
	}
}
