using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PropertyEditor
{
	internal abstract class LocalOptionsHelper
	{
		#region Local Definitions

		static readonly string SPLIT_POSITION = "SplitPosition";
		static readonly string PANEL1_MINIMIZED = "Panel1Minimized";
		static readonly string PANEL2_MINIMIZED = "Panel2Minimized";
		static readonly string RESTORED_SPLITTER_RATIO = "RestoredSplitterRatio";

		private static readonly string SUB_KEY = "{5C1F0D3E-8B7A-4E52-9A61-2F4D3C8B7E90}";

		#endregion

		/// <summary>
		/// Both the ratio and the absolute distance are stored; restoring prefers the ratio and
		/// falls back to the distance.
		/// </summary>
		public static void StoreSplitContainerExState(Guid persistenceGuid, SplitContainerEx splitContainer)
		{
			IOptionKey key = OptionKey.CreateSubKey(persistenceGuid.ToString());
			key[PANEL1_MINIMIZED] = splitContainer.Panel1Minimized;
			key[PANEL2_MINIMIZED] = splitContainer.Panel2Minimized;
			key[RESTORED_SPLITTER_RATIO] = splitContainer.RestoredSplitterRatio;
			key[SPLIT_POSITION] = splitContainer.SplitterDistance;
		}

		public static void RestoreSplitContainerExState(Guid persistenceGuid, SplitContainerEx splitContainer)
		{
			if ( OptionKey.HasSubKey(persistenceGuid.ToString()) )
			{
				IOptionKey key = OptionKey.OpenSubKey(persistenceGuid.ToString());

				// The ratio is used only when all three values exist with the right types; it
				// scales with the current height, e.g. 0.25 of 400 gives 100.
				if ( key.HasValue(PANEL1_MINIMIZED, typeof(bool)) && key.HasValue(PANEL2_MINIMIZED, typeof(bool))
					&& key.HasValue(RESTORED_SPLITTER_RATIO, typeof(double)) )
				{
					bool bPanel1Minimized = (bool) key[PANEL1_MINIMIZED];
					bool bPanel2Minimized = (bool) key[PANEL2_MINIMIZED];
					double fSplitterRatio = (double) key[RESTORED_SPLITTER_RATIO];
					splitContainer.SplitterDistance = (int)(fSplitterRatio * splitContainer.Height);

					if ( bPanel1Minimized )
						splitContainer.MinimizePanel1();
					if ( bPanel2Minimized )
						splitContainer.MinimizePanel2();
					return;
				}
				else if ( key.HasValue(SPLIT_POSITION, typeof(int)) )
				{
					var splitPosition = (int)key[SPLIT_POSITION];	
					splitContainer.SplitterDistance = splitPosition;
					return;
				}
			}

			// With no usable stored state the splitter starts at 30% of the height, e.g. 120 on a
			// 400-pixel container.
			splitContainer.SplitterDistance = (int)(0.3 * splitContainer.Height);
		}

		private static IOptionKey OptionKey
		{
			// The sub key is fetched again under the layout profile root on every access.
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.LayoutProfile).CreateSubKey(SUB_KEY);} 
		}

	}
}
