/*
 * Defines a settings model that is filled from a GenSettings object and lists the selectable
 * template and visualization names. Each setting has a View method and a Changed event carrying
 * its value in EventArgsT. Width, height and size each have a View method, but size changes are
 * reported only through VisuSizeChanged.
 */
using PELTELOR.ElreVia.Composer;
using System.Collections.Generic;

namespace ApplicationComposerDeviceDiagnosis
{
	internal interface IGenSettingsModel
	{
		void Initialize(GenSettings settings);

		IList<string> PossibleTemps { get; }
		IList<string> PossibleDDGVisus { get; }
		IGeneratorSettings GeneratorSettings { get; }

		void ViewDDGVisu(string visuName);
		void ViewPLCTemp(string visuName);
		void ViewBusTemp(string visuName);
		void ViewStackTemp(string visuName);
		void ViewParentDevTemp(string visuName);
		void ViewChildDevTemp(string visuName);
		void ViewDetailsTemp(string visuName);
		void ViewVisuSize(System.Drawing.Size siz);
		void ViewVisuWidth(int width);
		void ViewVisuHeight(int height);
		void ViewVisuSpacing(int space);

		event EventHandlerTT<string> DDGVisuChanged;
		event EventHandlerTT<string> PLCTempChanged;
		event EventHandlerTT<string> BusTempChanged;
		event EventHandlerTT<string> StackTempChanged;
		event EventHandlerTT<string> ParentDevTempChanged;
		event EventHandlerTT<string> ChildDevTempChanged;
		event EventHandlerTT<string> DetailsTempChanged;
		event EventHandlerTT<System.Drawing.Size> VisuSizeChanged;
		event EventHandlerTT<int> VisuSpacingChanged;
	}
}
