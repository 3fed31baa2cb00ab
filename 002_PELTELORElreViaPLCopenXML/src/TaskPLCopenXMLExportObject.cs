/*
 * Writes a task as a PLCopen task element. The standard attributes come first, then one
 * pouInstance per assigned POU, carrying provider-supplied data and documentation. An addData
 * block follows with the full task settings, the watchdog, and any customer-specific data. For
 * cyclic tasks the interval is converted to microseconds by a static scanner. The scanner accepts
 * either a duration literal or a plain integer with a µs or ms unit.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class TaskPLCopenXMLExportObject 
		: AbstractPLCopenXMLExportObject
	{
		private ITaskObject _taskObject;
			
		internal TaskPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, ITaskObject taskObject) : base(parent, nProjectHandle, objectGuid)
		{
			_taskObject = taskObject;
		}

		#region Overrides

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; } 
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Task; }
		}

		public override bool RequiresParentObject
		{
			get { return true; }
		} 

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			writer.WriteStartElement("task");
			writer.WriteAttributeString("name", this.Name);

			// Event and Status tasks both take their single attribute from Event. ExternalEvent
			// and Freewheeling tasks get neither single nor interval.
			if (_taskObject.KindOf == KindOfTask.Event || _taskObject.KindOf == KindOfTask.Status)
			{
				if (!string.IsNullOrEmpty(_taskObject.Event))
					writer.WriteAttributeString("single", _taskObject.Event);

			}
			else if (_taskObject.KindOf == KindOfTask.Cyclic)
			{
				if (!string.IsNullOrEmpty(_taskObject.Interval))
				{
					// For example, a duration the scanner reads as 10 becomes 10000 µs. That is
					// 100000 ticks of 100 ns, which XmlConvert writes as PT0.01S. An interval that
					// cannot be parsed gives 0, which is written as PT0S.
					uint ui = GetIntervalUs(_taskObject.Interval, _taskObject.IntervalUnit);
					// Casting to long before the multiply by 10 keeps a large microsecond count
					// from overflowing uint.
					TimeSpan ts = new TimeSpan((long)ui * 10L);
					writer.WriteAttributeString("interval", System.Xml.XmlConvert.ToString(ts));
				}
			}
			int priority;
			// A priority that does not parse as int is left out without any report.
			if (!string.IsNullOrEmpty(_taskObject.Priority) && int.TryParse(_taskObject.Priority, out priority))
				writer.WriteAttributeString("priority", XmlConvert.ToString(priority));

			#region PouInstance

			if (_taskObject.POUs != null)
			{
				foreach (IPouObject pouObject in _taskObject.POUs)
				{
					writer.WriteStartElement("pouInstance");
					writer.WriteAttributeString("name", pouObject.Name);
					writer.WriteAttributeString("typeName", string.Empty);

					LList<IData> dataList = new LList<IData>();
					// Every registered provider may add data for this POU instance, and null
					// results are skipped.
					foreach (IPLCopenXMLAddDataProvider addDataProvider in PLCopenXMLExportService.AddDataProviders)
					{
						IData[] data = addDataProvider.GetAddDataPOUInstance(this.ProjectHandle, this.ObjectGuid, pouObject, reporter);
						if (data != null)
							dataList.AddRange(data);
					}

					bool bOpen = false;
					// WriteDataElements sets bOpen when it leaves an element open, and that
					// element is closed here. With no data, nothing extra is written.
					AbstractPLCopenXMLExportObject.WriteDataElements(writer, dataList.ToArray(), ref bOpen);
					if (bOpen)
						writer.WriteEndElement(); //addData


					AbstractPLCopenXMLExportObject.ExportDocumentation(writer, pouObject.Comment);
					writer.WriteEndElement(); //pouInstance
				}
			}

			#endregion

			#region Task Settings

			bool bFirst = true;
			// This addData element stays open until the end of the method. Task settings and
			// customer data share it.
			writer.WriteStartElement("addData");
			writer.WriteStartElement("data");
			writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/tasksettings");
			writer.WriteAttributeString("handleUnknown", "implementation");

			writer.WriteStartElement("TaskSettings");
			// Any KindOf value not listed here writes no KindOfTask attribute.
			switch (_taskObject.KindOf)
			{
				case KindOfTask.Cyclic:
					writer.WriteAttributeString("KindOfTask", "Cyclic");
					break;
				case KindOfTask.Event:
					writer.WriteAttributeString("KindOfTask", "Event");
					break;
				case KindOfTask.ExternalEvent:
					writer.WriteAttributeString("KindOfTask", "ExternalEvent");
					break;
				case KindOfTask.Freewheeling:
					writer.WriteAttributeString("KindOfTask", "Freewheeling");
					break;
				case KindOfTask.Status:
					writer.WriteAttributeString("KindOfTask", "Status");
					break;
			}
			
			// The raw Interval and IntervalUnit strings are written here alongside the converted
			// interval attribute above.
			if (!string.IsNullOrEmpty(_taskObject.Interval))
				writer.WriteAttributeString("Interval", _taskObject.Interval);

			if (!string.IsNullOrEmpty(_taskObject.IntervalUnit))
				writer.WriteAttributeString("IntervalUnit", _taskObject.IntervalUnit);

			if (!string.IsNullOrEmpty(_taskObject.Event))
				writer.WriteAttributeString("Event", _taskObject.Event);

			if (!string.IsNullOrEmpty(_taskObject.ExternalEvent))
				writer.WriteAttributeString("ExternalEvent", _taskObject.ExternalEvent);

			// These two flags exist only on ITaskObject2 and are written only when true.
			if (_taskObject is ITaskObject2)
			{
				if (((ITaskObject2)_taskObject).Implicit)
					writer.WriteAttributeString("Implicit", "true");

				if (((ITaskObject2)_taskObject).WithinSPSTimeSlicing)
					writer.WriteAttributeString("WithinSPSTimeSlicing", "true");
			}
			
			writer.WriteStartElement("Watchdog");
			// bool.ToString() gives "True" or "False", so it is lowercased to the XML boolean
			// form.
			writer.WriteAttributeString("Enabled", _taskObject.Watchdog.Enabled.ToString().ToLowerInvariant());

			if (!string.IsNullOrEmpty(_taskObject.Watchdog.Time))
				writer.WriteAttributeString("Time", _taskObject.Watchdog.Time);

			if (!string.IsNullOrEmpty(_taskObject.Watchdog.TimeUnit))
				writer.WriteAttributeString("TimeUnit", _taskObject.Watchdog.TimeUnit);

			if (!string.IsNullOrEmpty(_taskObject.Watchdog.Sensitivity))
				writer.WriteAttributeString("Sensitivity", _taskObject.Watchdog.Sensitivity);

			// This closes Watchdog, and the next two calls close TaskSettings and data. Customer
			// data is then appended inside the same addData.
			writer.WriteEndElement();

			writer.WriteEndElement();
			writer.WriteEndElement();

			AbstractPLCopenXMLExportObject.ExportCustomerAddData(writer, ref bFirst, _taskObject, PLCopenXMLObjectType.Task, reporter);

			writer.WriteEndElement(); //addData
			writer.WriteEndElement(); //task
			#endregion
		}
		#endregion

		#region Methods
		/// <summary>
		/// A duration literal is tried first. Otherwise the input must be a plain integer, and the
		/// unit must be exactly "µs" or "ms". For example, "20" with "ms" gives 20000. Any other
		/// unit, or text that cannot be parsed, returns 0.
		/// </summary>
		private static uint GetIntervalUs(string stIntervalIn, string stIntervalUnit)
		{
			uint duration = 0;
			if (ScanDuration(stIntervalIn, out duration))
				return duration *=1000; //µs
			else
			{
				if (ScanDWORD(stIntervalIn, out duration))
				{
					if (stIntervalUnit == "µs")
						return duration;
					else if (stIntervalUnit == "ms")
						return duration * 1000;
				}
			}
			return 0;
		}
		#endregion

		#region Code from TaskConfigWinControl
		private static bool ScanDuration(string st, out uint uiDuration)
		{
			uiDuration = 0;
			// The scanner and token are static and shared by both scan methods, so each call
			// reinitializes the scanner with its own input.
			s_scanner.Initialize(st);

			//nächsten Token einlesen
			TokenType tt = s_scanner.GetNext(out s_token);

			if (tt == TokenType.Duration)
			{
				bool bOverflow = false;
				s_scanner.GetDuration(s_token, ref uiDuration, ref bOverflow);
				if (bOverflow)
					return false;	//im Wertebereich?
				// Any token after the duration makes the whole input invalid.
				if (s_scanner.GetNext(out s_token) != TokenType.EOF)
					return false;	//Ende des Scanners?
				return true;		//alles OK
			}
			return false;	
		}
		private static bool ScanDWORD(string st, out uint ui)
		{
			ui = 0;
			s_scanner.Initialize(st);

			bool bHex = false;
			bool ab = false;
			Operator Op = default(Operator);
			ulong n = 0;

			TokenType tt = s_scanner.GetNext(out s_token);

			if (tt == TokenType.Integer)
			{
				s_scanner.GetInteger(s_token, ref n, ref bHex, ref Op, ref ab);
				// The value is rejected when the scanner flags it as hex or sets ab.
				if (bHex || ab)
					return false;
				// Values above uint.MaxValue are rejected before the narrowing cast.
				if (n > uint.MaxValue || n < uint.MinValue)
					return false;
				if (s_scanner.GetNext(out s_token) != TokenType.EOF)
					return false;	//Ende des Scanners?
				ui = (uint)n;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The scanner is created once, at type initialization, with empty input. ScanDuration and
		/// ScanDWORD supply the real text through Initialize.
		/// </summary>
		private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false); 
		private static IToken s_token;
		#endregion
	}
}
