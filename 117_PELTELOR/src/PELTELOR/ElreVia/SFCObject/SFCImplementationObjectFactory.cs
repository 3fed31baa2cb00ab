using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Creates the SFC body of a POU: a chart of one segment. SFC keeps its steps' state between
	/// calls, so it is offered for programs and function blocks only.
	/// </summary>
	[TypeGuid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}")]
	public class SFCImplementationObjectFactory : IImplementationObjectFactory, IRequiresState
	{
		/// <summary>
		/// The TypeGuid of a plug-in type, read from its own attribute; a type without one throws.
		/// </summary>
		public static Guid TypeGuid(Type type)
		{
			object[] atts = type.GetCustomAttributes(typeof(TypeGuidAttribute), false);
			if (atts.Length == 0)
				throw new ArgumentException("The type has no TypeGuid attribute.", "type");
			return ((TypeGuidAttribute)atts[0]).Guid;
		}

		public string Name
		{
			get { return Strings.GetString("FactoryName"); }
		}

		public string Description
		{
			get { return Name; }
		}

		public Icon SmallIcon
		{
			get { return Strings.GetIcon("SFCSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		/// <summary>
		/// Every call returns a new chart with the attribute categories and descriptions of the
		/// loaded attribute factories.
		/// </summary>
		public IImplementationObject Create()
		{
			SFCImplementationObject implementation = new SFCImplementationObject();
			implementation.AddCategoriesAndAttributes();
			return implementation;
		}
	}
}
