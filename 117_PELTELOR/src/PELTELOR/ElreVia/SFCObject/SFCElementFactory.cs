using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Creates the elements of a chart, each with the attributes that the loaded attribute factories
	/// give its kind, and names the kinds (key, localized name, icon) for editors and messages.
	/// </summary>
	[TypeGuid("{BAB5042C-F193-4f33-8783-01175F3B3267}")]
	public class SFCElementFactory : ISFCElementFactory2
	{
		/// <summary>The kinds of elements, their keys in the order that ClassElements lists them.</summary>
		private static readonly Type[] CLASSES = new Type[] { typeof(SFCStep), typeof(SFCTransition), typeof(SFCActionAssociation), typeof(SFCBranch), typeof(SFCJump), typeof(SFCMacro) };
		private static readonly string[] CLASS_KEYS = new string[] { "Step", "Transition", "ActionAssociation", "Branch", "Jump", "Macro" };

		/// <summary>
		/// Adds to the element the attributes of each loaded attribute factory for its kind; an
		/// attribute it has already takes the new one's place with its value kept.
		/// </summary>
		public static void AddAttribuesTo(SFCElement element)
		{
			foreach (object objFactory in SFCAttributeFactoryManager.Singleton.Factories)
			{
				ISFCAttributeFactory factory = objFactory as ISFCAttributeFactory;
				if (factory != null)
					element.AddAttributes(factory.CreateAttributes(element.GetType()));
			}
		}

		private static T Create<T>(T element) where T : SFCElement
		{
			AddAttribuesTo(element);
			return element;
		}

		public ISFCStep CreateStep() { return Create(new SFCStep()); }

		public ISFCTransition CreateTransition() { return Create(new SFCTransition()); }

		public ISFCSegment CreateSegment() { return Create(new SFCSegment()); }

		public ISFCBranch CreateBranch() { return Create(new SFCBranch()); }

		public ISFCJump CreateJump() { return Create(new SFCJump()); }

		public ISFCMacro CreateMacro() { return Create(new SFCMacro()); }

		public ISFCActionAssociation CreateActionAssociation() { return Create(new SFCActionAssociation()); }

		/// <summary>One new element of each kind.</summary>
		public ISFCElement[] ClassElements
		{
			get
			{
				return new ISFCElement[] { CreateStep(), CreateTransition(), CreateActionAssociation(), CreateBranch(), CreateJump(), CreateMacro() };
			}
		}

		/// <summary>The key of the element's kind (e.g. "Step"); null for a kind not listed (a segment).</summary>
		public string GetElementClassKey(ISFCElement element)
		{
			for (int i = 0; i < CLASSES.Length; i++)
			{
				if (CLASSES[i].IsInstanceOfType(element))
					return CLASS_KEYS[i];
			}
			return null;
		}

		public string GetElementClassName(ISFCElement element)
		{
			string stKey = GetElementClassKey(element);
			return stKey == null ? null : Strings.GetString("ElementClass." + stKey);
		}

		public Icon GetElementClassIcon(ISFCElement element)
		{
			string stKey = GetElementClassKey(element);
			return stKey == null ? null : Strings.GetIcon(stKey + ".ico");
		}
	}
}
