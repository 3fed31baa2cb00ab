namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Collects the step names of a chart (its identifiers, case-insensitive) with the name of the
	/// object that holds the chart; a name already collected keeps its first holder.
	/// </summary>
	internal class SFCStepLabelCollector : SFCTreeProcessor
	{
		private readonly string _stOwnerName;
		private readonly LDictionaryCI<string> _dictStepNames;

		public SFCStepLabelCollector(string stOwnerName, LDictionaryCI<string> dictStepNames)
		{
			_stOwnerName = stOwnerName;
			_dictStepNames = dictStepNames;
		}

		protected override void ProcessElement(SFCElement element)
		{
			ISFCStep step = element as ISFCStep;
			if (step != null)
			{
				string stName = Common.GetIdentifier(step.Name);
				if (!_dictStepNames.ContainsKey(stName))
					_dictStepNames.Add(stName, _stOwnerName);
			}
		}

		protected override void ProcessAttribute(SFCAttribute attribute)
		{
		}
	}
}
