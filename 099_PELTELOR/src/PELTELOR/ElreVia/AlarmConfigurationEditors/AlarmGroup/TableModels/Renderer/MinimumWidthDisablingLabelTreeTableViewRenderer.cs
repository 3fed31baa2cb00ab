/*
 * Sizes and colors label cells. Unless a stored column width exists, the preferred width is never
 * below a configured minimum. While the text list is unavailable, text is drawn in dark gray.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;

using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer
{
	internal sealed class MinimumWidthDisablingLabelTreeTableViewRenderer : ColumnWidthPreservingTreeTableRenderer
	{
		private int _iMinWidth;
		private IAlarmGroupObjectModel _alarmGroupObjectModel;


		internal MinimumWidthDisablingLabelTreeTableViewRenderer(int iMinWidth, IAlarmGroupObjectModel alarmGroupObjectModel) : base(false)
		{
			_iMinWidth = iMinWidth;
			_alarmGroupObjectModel = alarmGroupObjectModel;
		}


		public override int GetPreferredWidth(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (IsStoredColumnWidthAvailable(node, nColumnIndex))
			{
				return base.GetPreferredWidth(node, nColumnIndex, g);
			}

			int iWidth = base.GetPreferredWidth(node, nColumnIndex, g);

			// The larger width wins: with a minimum of 80 and a base width of 50 the result is 80,
			// and with a base width of 120 it is 120.
			if (_iMinWidth < iWidth)
			{
				return iWidth;
			}

			return _iMinWidth;
		}


		/// <summary>
		/// Each call returns a new brush in the unavailable case, so the caller owns it and must
		/// dispose it.
		/// </summary>
		protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			if (!_alarmGroupObjectModel.TextListAdapter.Available)
			{
				return new SolidBrush(Color.DarkGray);
			}

			return base.GetForeColorBrush(node, nColumnIndex);
		}
	}
}
