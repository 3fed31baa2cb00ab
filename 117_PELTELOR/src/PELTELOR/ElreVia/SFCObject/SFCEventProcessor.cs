/*
 * Subscribes or unsubscribes one fixed set of handlers on every element and attribute that the
 * SFCTreeProcessor walk reaches; the flag given at construction decides which for the whole walk.
 * Elements get the id-changed and attribute-added handlers, containers also get element-added and
 * element-removed, and attributes get id-changed and value-changed. A detaching walk removes a
 * handler only if it is passed delegates equal to the ones used for attaching.
 */
namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Attaches the implementation's handlers to the events of the walked chart (children added to
	/// and removed from containers, ids changed, attributes added, attribute values changed), or
	/// detaches them.
	/// </summary>
	internal class SFCEventProcessor : SFCTreeProcessor
	{
		private readonly SFCElementEventHandler _ehElementAdded;
		private readonly SFCElementEventHandler _ehElementRemoved;
		private readonly SFCItemIdChangedEventHandler _ehIdChanged;
		private readonly SFCAttributeEventHandler _ehAttributeAdded;
		private readonly SFCAttributeValueChangedEventHandler _ehValueChanged;
		/// <summary>
		/// True subscribes and false unsubscribes; one instance never does both.
		/// </summary>
		private readonly bool _bAttach;

		public SFCEventProcessor(SFCElementEventHandler ehElementAdded, SFCElementEventHandler ehElementRemoved,
			SFCItemIdChangedEventHandler ehIdChanged, SFCAttributeEventHandler ehAttributeAdded,
			SFCAttributeValueChangedEventHandler ehValueChanged, bool bAttach)
		{
			_ehElementAdded = ehElementAdded;
			_ehElementRemoved = ehElementRemoved;
			_ehIdChanged = ehIdChanged;
			_ehAttributeAdded = ehAttributeAdded;
			_ehValueChanged = ehValueChanged;
			_bAttach = bAttach;
		}

		protected override void ProcessElement(SFCElement element)
		{
			// Null for non-container elements, which then get only the id and attribute handlers.
			SFCContainer container = element as SFCContainer;
			if (_bAttach)
			{
				element.IdChanged += _ehIdChanged;
				element.AttributeAdded += _ehAttributeAdded;
				if (container != null)
				{
					container.AttachToElementAdded(_ehElementAdded);
					container.AttachToElementRemoved(_ehElementRemoved);
				}
			}
			else
			{
				element.IdChanged -= _ehIdChanged;
				element.AttributeAdded -= _ehAttributeAdded;
				if (container != null)
				{
					container.DetachFromElementAdded(_ehElementAdded);
					container.DetachFromElementRemoved(_ehElementRemoved);
				}
			}
		}

		/// <summary>
		/// Attributes get no attribute-added handler, only the id and value handlers.
		/// </summary>
		protected override void ProcessAttribute(SFCAttribute attribute)
		{
			if (_bAttach)
			{
				attribute.IdChanged += _ehIdChanged;
				attribute.ValueChanged += _ehValueChanged;
			}
			else
			{
				attribute.IdChanged -= _ehIdChanged;
				attribute.ValueChanged -= _ehValueChanged;
			}
		}
	}
}
