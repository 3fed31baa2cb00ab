using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// Class represents the PLCopenXML &lt;CFC&gt; element and all of its subelements.
	/// </summary>
	/// <remarks>
	/// Internally graphical elements are modeled as a collection of <see cref="GraphicalObjectBase"/> derived elements.
	/// </remarks>
	class CFC : IGraphicalLanguage
	{
		/// <summary>
		/// Constructor will build up the graphical element collection from a XML document.
		/// </summary>
		/// <param name="element">The XmlElement representing the &lt;CFC&gt; element in a PLCopenXML document.</param>
		/// <param name="reporter">The import reporter.</param>
		internal CFC(XmlElement element, IPLCopenXMLImportReporter reporter)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			if(reporter == null)
			{
				throw new ArgumentNullException("reporter");
			}

			GraphicalObjectBase gob;
			foreach(XmlNode childNode in element.ChildNodes)
			{
				// Whitespace, comments and other non-element nodes are skipped, which keeps the
				// casts to XmlElement below valid.
				if(childNode.NodeType != XmlNodeType.Element) {
					continue;
				}

				// assert: node is XmlElement
				
				gob = null;
				switch(childNode.Name) {
					case PLCopenXMLNames.Comment:
						gob = new Comment((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Error:
						gob = new Error((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Connector:
						gob = new Connector((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Continuation:
						gob = new Continuation((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.ActionBlock:
						gob = new ActionBlock((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.VendorElement:
						gob = new VendorElement((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Block:
						gob = new Block((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.InVariable:
						gob = new InVariable((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.OutVariable:
						gob = new OutVariable((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.InOutVariable:
						gob = new InOutVariable((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Label:
						gob = new Label((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Jump:
						gob = new Jump((XmlElement)childNode, reporter, false);
						break;
					case PLCopenXMLNames.Return:
						gob = new Return((XmlElement)childNode, reporter, false);
						break;
					// Unknown element names are reported and the node is skipped; gob stays null,
					// so nothing is added.
					default:
						reporter.ReportError(String.Format(Properties.Resources.ImportError_CFC_UnknownElement, childNode.Name));
						break;
				}
				
				if(gob != null) {
					// The first object with a given local id is kept, and later duplicates are
					// reported and dropped, so _objects and _table always hold the same set.
					if(!_table.ContainsKey(gob.LocalId)) {
						_objects.Add(gob);
						_table[gob.LocalId] = gob;
					}
					else {
						reporter.ReportError(String.Format(Properties.Resources.ImportError_LocalIdNotUnique, gob.LocalId));
					}
				}

			} // foreach XmlNode
		}

		/// <summary>
		/// Constructor builds up a collection of graphical objects from a CFC implementation.
		/// </summary>
		/// <param name="implObj">The CFC implementation object to generate graphical objects from.</param>
		/// <param name="reporter">The export reporter.</param>
		internal CFC(ICFCImplementationObject implObj, IPLCopenXMLExportReporter reporter)
		{
			if(implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			// _implObj must be set before Accept, because the visitor calls GetExecutionOrder and
			// GetConnectedItem, which read it.
			_implObj = implObj;
			// The visitor's constructor throws on a null reporter, so this constructor rejects one
			// too.
			ExportVisitor visitor = new ExportVisitor(this, reporter);
			implObj.Accept(visitor);
		}

		/// <summary>
		/// Access to an item from the internal collection by its local identifier.
		/// </summary>
		/// <param name="nLocalId">The local identifier of the item to access.</param>
		public GraphicalObjectBase this[ulong nLocalId] {
			get {
				GraphicalObjectBase gob;
				// A local id with no object gives null rather than an exception.
				_table.TryGetValue(nLocalId, out gob);
				return gob;
			}
		}

		/// <summary>
		/// Returns an enumerable collection with all graphical objects.
		/// </summary>
		/// <returns>A collection of graphical objects.</returns>
		public IEnumerable<GraphicalObjectBase> GetAllObjects() 
		{
			// This enumerates _table, while Dump writes from _objects.
			return _table.Values;
		}
	

		/// <summary>
		/// Adds a graphical object to the local collection.
		/// </summary>
		/// <param name="gob">Graphical Object to be added.</param>
		private void AddObject(GraphicalObjectBase gob)
		{
			// Export ids come from GetNextLocalId, which never returns an id already in _table, so
			// no entry is overwritten here.
			_objects.Add(gob);
			_table[gob.LocalId] = gob;
		}

		/// <summary>
		/// Find the next unused local id for a new graphical object.
		/// </summary>
		/// <param name="pendingIds">A collection of pending ids.</param>
		/// <returns>An unused local id.</returns>
		private ulong GetNextLocalId(ICollection<ulong> pendingIds)
		{
			// The candidate only moves past ids already in _table or in pendingIds, and it is not
			// advanced after being returned, so two calls give the same id unless the caller
			// registers the first one in between.
			while(_table.ContainsKey(_nNextLocalIdCandidate) || pendingIds.Contains(_nNextLocalIdCandidate))
			{
				_nNextLocalIdCandidate++;
			}
			return _nNextLocalIdCandidate;
		}

		/// <summary>
		/// Return the execution order of the CFC item.
		/// </summary>
		/// <param name="item">The item to get the execution order for.</param>
		/// <returns>An number representing the execution order.</returns>
		private ulong GetExecutionOrder(ICFCItem item)
		{
			// This reads _implObj, which only the export constructor sets.
			return (ulong)_implObj.GetExecutionOrder(item);			
		}

		/// <summary>
		/// Get the CFC object connected with the item. Writes the output variable name to the string out parameter.
		/// </summary>
		/// <param name="item">A CFC input pin or a CFC connection.</param>
		/// <param name="stOutputPinText">Out parameter. Is set to the output variable name of the connected object, if it is a CFC element.</param>
		/// <returns>The connected CFC object.</returns>
		private ICFCItem GetConnectedItem(ICFCItem item, out string stOutputPinText)
		{
			// For a pin, the result is the connection whose destination is that pin, and the text
			// is set to null. For a connection, the result is the element that owns the source
			// pin, together with that pin's text.
			if(item is ICFCPin) {

				// search for the connection that has an input pin or continuation as destination
				foreach(ICFCItem connection in _implObj.Items) {
					if(connection is ICFCConnection) {
						ICFCConnection cfccon = (ICFCConnection)connection;
						// The first matching connection in Items order is returned.
						if(cfccon.DestinationPinId == item.Id) {
							stOutputPinText = null;
							return connection;
						}
					}
				}

			}
			else if(item is ICFCConnection) {
				
				// search for the element that has an output pin as the connection source
				foreach(ICFCItem element in _implObj.Items) {
					if(element is ICFCElement) {
						ICFCElement cfcelement = (ICFCElement)element;
						foreach(ICFCPin output in cfcelement.Outputs) {
							if(output.Id == ((ICFCConnection)item).SourcePinId) {

								if(output.Direction == PinDirection.Out) {
									// the text is in the outputs section of the texts
									int nOutIndex = cfcelement.Outputs.IndexOf(output);
									// An element's texts hold all input texts first and then the
									// output texts, so an Out pin's name sits at Inputs.Count plus
									// its position in Outputs; with 2 inputs, the first output's
									// name is text 2.
									stOutputPinText = ((ICFCText)cfcelement.Texts[cfcelement.Inputs.Count + nOutIndex]).Text;
								}
								else {
									// the text is in the inputs section of the texts
									int nInIndex = cfcelement.Inputs.IndexOf(output);
									// An output-list pin whose direction is not Out takes its name
									// from the input section of the texts, indexed by its position
									// in Inputs rather than in Outputs.
									stOutputPinText = ((ICFCText)cfcelement.Texts[nInIndex]).Text;
								}

								return cfcelement;
							}
						}
					}
				}
			}

			// When nothing matches, the text is empty rather than null, which callers can tell
			// apart from the pin case.
			stOutputPinText = string.Empty;
			return null;
		}


		/// <summary>
		/// Dumps Add+Data containing CFC specific information.
		/// </summary>
		/// <param name="writer">The output stream.</param>
		internal void Dump(XmlWriter writer)
		{
			if(writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// Written structure: addData, then data with name and handleUnknown, then CFC, with
			// each object's own element inside in _objects order.
			writer.WriteStartElement(PLCopenXMLNames.AddData);
				writer.WriteStartElement(PLCopenXMLNames.Data);
					writer.WriteAttributeString(PLCopenXMLNames.Name, PLCopenXMLNames.NameCFC);
					writer.WriteAttributeString(PLCopenXMLNames.HandleUnknown, PLCopenXMLNames.HandleUnknownImplementation);
					writer.WriteStartElement(PLCopenXMLNames.CFC);
						foreach(GraphicalObjectBase gob in _objects)
						{
							gob.Dump(writer);
						}
					writer.WriteEndElement();
				writer.WriteEndElement();
			writer.WriteEndElement();
		}


		/// <summary>
		/// For each graphical object create a graphical implementation part.
		/// </summary>
		/// <param name="implObj">The CFC item factory.</param>
		/// <param name="reporter">The import reporter.</param>
		internal void Build(ICFCImplementationObject implObj, IPLCopenXMLImportReporter reporter)
		{
			if(implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			if(reporter == null)
			{
				throw new ArgumentNullException("reporter");
			}

			// Now we will start traversing all unprocessed local ids as follows:
			// 1) get the next unprocessed terminal define the traversal to start with it.
			// 2) traverse recursively until we reach missing mandatory input connections or a recursion of the same graph item:
			//		a) if we reach missing input connections, skip the local id.
			//		b) if we recursively traverse unprocessed local ids and we find the initial local id (or a recursion for some other reason)
			//			report "local id not fully processed"
			// 3) goto 1)

			// Graphical objects are implicitely terminal, if their execution order is zero (they are executed at last).
			// We have to sort by the execution order to make sure that terminals will be created in the correct order.

			LList<ulong> unprocIds = new LList<ulong>();
			// Every imported local id starts out unprocessed; GetNextTerminal,
			// GetNextImportableObject and the factories remove ids as they are handled.
			unprocIds.AddRange(_table.Keys);

			LDictionary<ulong, ICFCItem> cfcitem_table = new LDictionary<ulong, ICFCItem>();
			LDictionary<long, ulong> cfcobj2coid = new LDictionary<long, ulong>();
			LList<ulong> procIds = new LList<ulong>();

			while(unprocIds.Count > 0)
			{
				// Each pass starts a traversal from a terminal and removes it from unprocIds.
				GraphicalObjectBase startingPoint = GetNextTerminal(unprocIds);
				if(startingPoint == null)
				{
					// When no terminal remains, the rest is handled by the second loop below.
					break;
				}

				// The factory shares unprocIds, the item table, the id map and the processed list
				// across all traversals, so ids consumed in one traversal are not started again.
				CFCImplementationPartFactory factory = new CFCImplementationPartFactory(this, implObj, 
					unprocIds, cfcitem_table, cfcobj2coid, procIds, startingPoint.LocalId, reporter);
				startingPoint.CreateImplementationPart<CFCImplementationPart>(factory);
			}

			// At this point there should be only objects left that are always mandatory. 
			// We have to produce an error "local id not processed" all remaining unprocessed objects.
			while(unprocIds.Count > 0)
			{
				// Any object that is not a connector may start a traversal here; connectors are
				// never picked.
				GraphicalObjectBase startingPoint = GetNextImportableObject(unprocIds);
				if(startingPoint == null)
				{
					// signal errors
					for(int i = 0; i < unprocIds.Count; i++)
					{
						// signal failure
						startingPoint = (GraphicalObjectBase)_table[unprocIds[i]];
						reporter.ReportError(String.Format(Properties.Resources.ImportError_CFC_ElementNotImported, startingPoint.LocalId));
					}
					break;
				}

				CFCImplementationPartFactory factory = new CFCImplementationPartFactory(this, implObj,
					unprocIds, cfcitem_table, cfcobj2coid, procIds, startingPoint.LocalId, reporter);
				startingPoint.CreateImplementationPart<CFCImplementationPart>(factory);
			}
		}

		/// <summary>
		/// Returns the next terminal from the collection and removes it from the collection.
		/// </summary>
		/// <param name="pending">The collection of local ids to search in.</param>
		/// <returns>Graphical element that can be safely
		/// processed without constraints regarding the execution order.</returns>
		private GraphicalObjectBase GetNextTerminal(IList<ulong> pending)
		{
			Debug.Assert(pending != null);

			for(int i = 0; i < pending.Count; i++)
			{
				GraphicalObjectBase gob = (GraphicalObjectBase)_table[pending[i]];
				if(gob.IsTerminal(this))
				{
					// Removing at index i is fine because the method returns right away.
					pending.RemoveAt(i);
					return gob;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the next element that can be imported according to their CFC implementation
		/// proccessing rules and removes it from the pending collection.
		/// </summary>
		/// <param name="pending">The collection of local ids to search in.</param>
		/// <returns>Graphical element that can be processed.</returns>
		private GraphicalObjectBase GetNextImportableObject(IList<ulong> pending)
		{
			Debug.Assert(pending != null);

			for(int i = 0; i < pending.Count; i++)
			{
				GraphicalObjectBase gob = (GraphicalObjectBase)_table[pending[i]];
				// connectors are never importable except in unhandled special cases
				// which happen upon file modifications or truncations
				if(!(gob is Connector))
				{
					// Removing at index i is fine because the method returns right away.
					pending.RemoveAt(i);
					return gob;
				}
			}

			return null;
		}


		/// <summary>
		/// Class builds up a CFC element from a CFC implementation.
		/// Visit all items of the implementation and generate graphical objects for them.
		/// </summary>
		private class ExportVisitor : ICFCItemVisitor
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="cfc">The CFC object to generate into.</param>
			/// <param name="reporter">The export reporter.</param>
			public ExportVisitor(CFC cfc, IPLCopenXMLExportReporter reporter)
			{
				if(cfc == null)
				{
					throw new ArgumentNullException("cfc");
				}
				if(reporter == null)
				{
					throw new ArgumentNullException("reporter");
				}
				_cfc = cfc;
				_reporter = reporter;
			}

			/// <summary>
			/// Visit the implementation object and all of its items that have not been visited yet.
			/// </summary>
			/// <param name="impl">The CFC implementation to visit.</param>
			public void Visit(ICFCImplementationObject impl)
			{
				if(impl == null)
				{
					throw new ArgumentNullException("impl");
				}

				// When Items is null nothing is exported and the CFC stays empty.
				if(impl.Items != null)
				{
					foreach(ICFCItem item in impl.Items)
					{
						if(!_acceptedItems.Contains(item.Id))
						{
							// The id is added before Accept because recursion through inputs and
							// sources checks the same list, and this keeps the item from being
							// visited a second time.
							_acceptedItems.Add(item.Id);
							item.Accept(this);
						}
					}
				}

			}

			/// <summary>
			/// Visit a CFC element.
			/// </summary>
			/// <param name="item">The CFC element to visit.</param>
			public void Visit(ICFCElement item)
			{
				// if we have this item in the map already we don't need to visit it again
				GraphicalObjectBase gob;
				// An item already in _map has been exported and keeps its local id.
				_map.TryGetValue(item, out gob);
				if(gob != null)
				{
					return;
				}
				// we have to start processing this objects beforehand because we need the correct local id 
				// when exporting subelements. there might be some connectors in the inputs that are references to this item.
				ulong nLocalId = _cfc.GetNextLocalId(_pendingObjects.Values);
				_pendingObjects.Add(item, nLocalId);
			
				// handle the desired execution order of the connected elements
				// make sure to generate a local id for their destinations and visit the connected elements first
				if(item.Inputs != null)
				{
					// The pin text is discarded; only the connected item is needed here.
					string stDummy;
					foreach(ICFCItem input in item.Inputs)
					{
						ICFCItem source = _cfc.GetConnectedItem(input, out stDummy);
						
						// Sources are exported first, so when this item's connection points are
						// built their local ids are usually found in _map. An item that is marked
						// accepted but still in progress is found in _pendingObjects instead.
						if(source != null && !_acceptedItems.Contains(source.Id)) {
							_acceptedItems.Add(source.Id);
							source.Accept(this);
						}
					}
				}

				// export the item
				if(item.GetType() == _boxElementType) {
					ExportBoxElement(item, nLocalId);
				}
				else if(item.GetType() == _inputElementType) {
					ExportInputElement(item, nLocalId);
				}
				else if(item.GetType() == _outputElementType) {
					ExportOutputElement(item, nLocalId);
				}
				else if(item.GetType() == _labelElementType) {
					ExportLabelElement(item, nLocalId);
				}
				else if(item.GetType() == _jumpElementType) {
					ExportJumpElement(item, nLocalId);
				}
				else if(item.GetType() == _returnElementType) {
					ExportReturnElement(item, nLocalId);
				}
				else if(item.GetType() == _commentElementType) {
					ExportCommentElement(item, nLocalId);
				}
				else if(item.GetType() == _composerElementType) {
					ExportComposerOrSelectorElement(item, nLocalId, true);
				}
				else if(item.GetType() == _selectorElementType) {
					ExportComposerOrSelectorElement(item, nLocalId, false);
				}
				else if(item.GetType() == _sinkConnectionMarkElementType) {
					ExportSinkConnectionMarkElement(item, nLocalId);
				}
				else if(item.GetType() == _sourceConnectionMarkElementType) {
					ExportSourceConnectionMarkElement(item, nLocalId);
				}
			}

			/// <summary>
			/// Visit a CFC text.
			/// </summary>
			/// <param name="item">The CFC text to visit.</param>
			public void Visit(ICFCText item)
			{
				// not used
			}

			/// <summary>
			/// Visit a CFC pin.
			/// </summary>
			/// <param name="item">The CFC pin to visit.</param>
			public void Visit(ICFCPin item)
			{
				// not used
			}

			/// <summary>
			/// Visit a CFC connection.
			/// </summary>
			/// <param name="item">The CFC connection to visit.</param>
			public void Visit(ICFCConnection item)
			{
				// if we have this item in the map already we don't need to visit it again
				GraphicalObjectBase gob;
				_map.TryGetValue(item, out gob);
				if(gob != null)
				{
					return;
				}
				// we have to start processing this objects beforehand because we need the correct local id 
				// when exporting subelements. there might be some connectors in the inputs that are references to this item.
				ulong nLocalId = _cfc.GetNextLocalId(_pendingObjects.Values);
				_pendingObjects.Add(item, nLocalId);
			
				// visit the source connected source
				string stDummy;
				if(item.SourcePin != null)
				{
					ICFCItem source = _cfc.GetConnectedItem(item, out stDummy);
					if(source != null && !_acceptedItems.Contains(source.Id))
					{
						_acceptedItems.Add(source.Id);
						source.Accept(this);
					}
				}

				// export the connection as a connector
				Position pos = new Position(item.Bounds.X, item.Bounds.Y);
				ConnectionPointIn cpi = CreateConnectionPointIn(item);
				AddData ad = GetAddData(item, null, PLCopenXMLNames.Connector);
				Connector connector = new Connector(pos, ad, null, nLocalId, 0, 0,
					null, cpi, string.Empty);
				AddObject(item, connector);
			}
			
			/// <summary>
			/// Visit a CFC parameter
			/// </summary>
			/// <param name="item">The CFC parameter to visit.</param>
			public void Visit(ICFCParameter item)
			{
				// not used
			}

			/// <summary>
			/// Returns an Add+Data object with the correct infos from the provider.
			/// Combines the given dictionary with the result from the call to the provider.
			/// </summary>
			/// <param name="item">The CFC object to export the Add+Data for.</param>
			/// <param name="addData">A collection of additional xml documents for the addData element.</param>
			/// <param name="stElement">The element requesting the data.</param>
			/// <returns>AddData element with the CFC extension.</returns>
			private AddData GetAddData(ICFCItem item, LDictionary<string, XmlDocument> addData, string stElement)
			{
				AddData ad;

				// create a copy of the given data
				if(addData == null)
				{
					// With no given data the AddData starts from an empty dictionary, and provider
					// entries are added on top of it.
					ad = new AddData(new LDictionary<string, XmlDocument>());
				}
				else
				{
					ad = new AddData(addData);
				}

				// request the provider for addtional data
				foreach(IPLCopenXMLAddDataProvider provider in PLCopenXMLExportService.AddDataProviders)
				{
					// Every registered provider is asked, using the owner's project handle and
					// object GUID. A null array, or an entry with null content, adds nothing.
					IData[] data = provider.GetAddDataObjectCFCBody(stElement, 
						_cfc._implObj.OwnerObject.MetaObject.ProjectHandle,
						_cfc._implObj.OwnerObject.MetaObject.ObjectGuid,
						item, _reporter);
					if(data != null)
					{
						foreach(IData d in data)
						{
							if(d.Content != null)
							{
								ad.AddNewData(d.Name, d.HandleUnknown, d.Content);
							}
						}
					}
				}
				return ad;
			}

			/// <summary>
			/// Build up a XML &lt;block&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportBoxElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				// add the call type
				string stCallType = string.Empty;
				switch(element.KindOfCall)
				{
					case KindOfCall.Base:
						stCallType = PLCopenXMLNames.CFCCallTypeBase;
						break;
					case KindOfCall.Function:
						stCallType = PLCopenXMLNames.CFCCallTypeFunction;
						break;
					case KindOfCall.FunctionBlock:
						stCallType = PLCopenXMLNames.CFCCallTypeFunctionBlock;
						break;
					case KindOfCall.FunctionBlockAction:
						stCallType = PLCopenXMLNames.CFCCallTypeFunctionBlockAction;
						break;
					case KindOfCall.LocalAction:
						stCallType = PLCopenXMLNames.CFCCallTypeLocalAction;
						break;
					case KindOfCall.LocalMethod:
						stCallType = PLCopenXMLNames.CFCCallTypeLocalMethod;
						break;
					case KindOfCall.Method:
						stCallType = PLCopenXMLNames.CFCCallTypeMethod;
						break;
					case KindOfCall.None:
						stCallType = PLCopenXMLNames.CFCCallTypeNone;
						break;
					case KindOfCall.Operator:
						stCallType = PLCopenXMLNames.CFCCallTypeOperator;
						break;
					case KindOfCall.Program:
						stCallType = PLCopenXMLNames.CFCCallTypeProgram;
						break;
					case KindOfCall.ProgramAction:
						stCallType = PLCopenXMLNames.CFCCallTypeProgramAction;
						break;
					// Call kinds not listed above are written as the None call type.
					default:
						stCallType = PLCopenXMLNames.CFCCallTypeNone;
						break;
				}

				LDictionary<string, XmlDocument> ld = new LDictionary<string,XmlDocument>();
				XmlDocument cfccalltype = new XmlDocument();
				cfccalltype.AppendChild(cfccalltype.CreateElement(PLCopenXMLNames.CFCCallType));
				// The call type is assigned as InnerXml, so it is parsed as markup rather than
				// escaped as text.
				cfccalltype.DocumentElement.InnerXml = stCallType;
				ld[PLCopenXMLNames.NameCFCCallType] = cfccalltype;

				AddData ad = GetAddData(element, ld, PLCopenXMLNames.Block);

				// create the input variables and inout variables
				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inouts = new LList<BoxInOutVariable>();
				if(element.Inputs != null)
				{
					// box inputs
					for(int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						// Inputs are walked twice so that all In pins come before all InOut pins
						// in the block, whatever their order in Inputs.
						if(pin.Direction == PinDirection.In)
						{
							string stName = null;
							if(element.Texts != null && i < element.Texts.Count)
							{
								stName = ((ICFCText)element.Texts[i]).Text;
							}
							if(String.IsNullOrEmpty(stName))
							{
								// The fallback name uses the 1-based position in Inputs, not the
								// position among In pins; with an InOut pin first, the next In pin
								// without text becomes "In2".
								stName = "In" + (i + 1);
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
			
							ConnectionPointIn cpi = CreateConnectionPointIn(element, 
								(ICFCPin)element.Inputs[i]);
							BoxInputVariable bi = new BoxInputVariable(
								null,			// localId
								stName,			// formalParameter
								bNegated,		// negated
								EdgeModifier.None,	// edge
								storage,		// storage
								false,			// noDesiredExecTime
								cpi				// connectionPointIn	 
								);
							inputs.Add(bi);
						}
					}

					// inouts
					for(int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if(pin.Direction == PinDirection.InOut)
						{
							string stName = null;
							if(element.Texts != null && i < element.Texts.Count)
							{
								stName = ((ICFCText)element.Texts[i]).Text;
							}
							if(String.IsNullOrEmpty(stName))
							{
								// As with inputs, the fallback number is the 1-based position in
								// Inputs, so it can skip numbers used by In pins.
								stName = "InOut" + (i + 1);
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
			
							ConnectionPointIn cpi = CreateConnectionPointIn(element, 
								(ICFCPin)element.Inputs[i]);
							// The output side of an inout gets an empty connection point with no
							// position.
							ConnectionPointOut cpo = new ConnectionPointOut(null, 
								string.Empty, null, null, null, false);
							BoxInOutVariable bio = new BoxInOutVariable(
								null,			// localId
								stName,			// formalParameter
								bNegated,		// negated
								EdgeModifier.None,	// edge
								storage,		// storage
								false,			// noDesiredExecTime
								cpi,			// connectionPointIn
								cpo				// connectionPointOut
								);
							inouts.Add(bio);
						}
					}
				}

				// create the output variables always one BoxOutputVariable
				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if(element.Outputs != null)
				{
					for(int i = 0; i < element.Outputs.Count; i++)
					{
						string stName = null;
						// Output names follow the input texts; an empty or missing text gives
						// "Out" plus the 1-based output index.
						if(element.Texts != null && (element.Inputs.Count + i) < element.Texts.Count)
						{
							stName = ((ICFCText)element.Texts[element.Inputs.Count + i]).Text;
						}
						if(String.IsNullOrEmpty(stName))
						{
							stName = "Out" + (i + 1);
						}

						bool bNegated;
						StorageModifier storage;
						GetFlags((ICFCPin)element.Outputs[i], out bNegated, out storage);

						// Output connection points are placed by row: output i is at (0, i).
						Position cppos = new Position(0, i);
						ConnectionPointOut cpo = new ConnectionPointOut(cppos, 
							string.Empty, null, null, null, false);
						BoxOutputVariable bo = new BoxOutputVariable(
							null,				// localId
							stName,				// formalParameter
							bNegated,			// negated
							EdgeModifier.None,	// edge
							storage,			// storage
							false,				// noDesiredExecTime
							cpo					// connectionPointOut	 
							);
						outputs.Add(bo);
					}
				}

				string stDesiredExecTime = string.Empty;
				string stDisplayStyle = string.Empty;
				// After the input and output texts, one more text holds the desired execution time
				// and a second holds the display style. With 2 inputs and 1 output these are texts
				// 3 and 4; a shorter list leaves them empty.
				if(element.Texts.Count >= (element.Inputs.Count + element.Outputs.Count + 1))
				{
					stDesiredExecTime = ((ICFCText)element.Texts[element.Inputs.Count + element.Outputs.Count]).Text;
				}
				if(element.Texts.Count >= (element.Inputs.Count + element.Outputs.Count + 2))
				{
					stDisplayStyle = ((ICFCText)element.Texts[element.Inputs.Count + element.Outputs.Count + 1]).Text;
				}

				// The exported order is one more than the implementation's value, so an
				// implementation order of 0 is written as 1.
				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				Block block = new Block(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					inputs,				// inputVariables
					inouts,				// inOutVariables
					outputs,			// outputVariables
					stDesiredExecTime,  // desiredExecTime
					stDisplayStyle		// presetDisplayStyle
					);
				AddObject(element, block);
			}


			/// <summary>
			/// Build up a XML &lt;inVariable&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportInputElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stExpression = string.Empty;
				if(element.Texts.Count > 0)
				{
					stExpression = ((ICFCText)element.Texts[0]).Text;
				}

				bool bNegated = false;
				StorageModifier storage = StorageModifier.None;
				ConnectionPointOut cpo = null;
				// Without an output pin, the variable keeps negated false, storage None and no
				// connection point out.
				if(element.Outputs.Count > 0)
				{
					GetFlags((ICFCPin)element.Outputs[0], out bNegated, out storage);
					cpo = new ConnectionPointOut(null, string.Empty, null, null, null, false);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData ad = GetAddData(element, null, PLCopenXMLNames.InVariable);

				InVariable invariable = new InVariable(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					cpo,				// connectionPointOut
					stExpression,		// expression
					bNegated,			// negated	
					EdgeModifier.None,	// edge
					storage				// storage
					);
				AddObject(element, invariable);
			}


			/// <summary>
			/// Build up a XML &lt;outVariable&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportOutputElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stExpression = string.Empty;
				if(element.Texts.Count > 0)
				{
					stExpression = ((ICFCText)element.Texts[0]).Text;
				}

				bool bNegated = false;
				StorageModifier storage = StorageModifier.None;
				ConnectionPointIn cpi = null;
				// Without an input pin, the variable keeps negated false, storage None and no
				// connection point in.
				if(element.Inputs.Count > 0)
				{
					GetFlags((ICFCPin)element.Inputs[0], out bNegated, out storage);
					cpi = CreateConnectionPointIn(element, 
						(ICFCPin)element.Inputs[0]);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData ad = GetAddData(element, null, PLCopenXMLNames.OutVariable);

				OutVariable outvariable = new OutVariable(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					cpi,				// connectionPointIn
					stExpression,		// expression
					bNegated,			// negated	
					EdgeModifier.None,	// edge
					storage				// storage
					);
				AddObject(element, outvariable);
			}


			/// <summary>
			/// Build up a XML &lt;label&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportLabelElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stLabel = string.Empty;
				if(element.Texts.Count > 0)
				{
					stLabel = ((ICFCText)element.Texts[0]).Text;
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData ad = GetAddData(element, null, PLCopenXMLNames.Label);

				Label label = new Label(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					stLabel				// label
					);
				AddObject(element, label);
			}


			/// <summary>
			/// Build up a XML &lt;jump&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportJumpElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stLabel = string.Empty;
				if(element.Texts.Count > 0)
				{
					stLabel = ((ICFCText)element.Texts[0]).Text;
				}

				ConnectionPointIn cpi = null;
				// A jump without an input pin is exported with no connection point in.
				if(element.Inputs.Count > 0)
				{ 
					cpi = CreateConnectionPointIn(element, 
						(ICFCPin)element.Inputs[0]);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData ad = GetAddData(element, null, PLCopenXMLNames.Jump);

				// Traditionally we don't store the conditions, they are defined/lost in ST
				// To be compatible with the standard we create a jump without condition which will lead to
				// a warning in the POU editor beeing build upon import. According to the standard
				// this is supposed to happen.
				Jump jump = new Jump(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					cpi,				// connectionPointIn
					stLabel				// label
					);
				AddObject(element, jump);
			}

			/// <summary>
			/// Build up a XML &lt;return&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportReturnElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				ConnectionPointIn cpi = null;
				if(element.Inputs.Count > 0)
				{ 
					cpi = CreateConnectionPointIn(element, 
						(ICFCPin)element.Inputs[0]);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData ad = GetAddData(element, null, PLCopenXMLNames.Return);

				// Traditionally we don't store the conditions, they are defined/lost in ST
				// To be compatible with the standard we create a return without condition which will lead to
				// a warning in the POU editor beeing build upon import. According to the standard
				// this is supposed to happen.
				Return ret = new Return(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					cpi					// connectionPointIn
					);
				AddObject(element, ret);
			}


			/// <summary>
			/// Build up a XML &lt;comment&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportCommentElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stText = string.Empty;
				if(element.Texts.Count > 0)
				{
					stText = ((ICFCText)element.Texts[0]).Text;
				}

				AddData ad = GetAddData(element, null, PLCopenXMLNames.Comment);

				// Comments are built without an execution order.
				Comment comment = new Comment(
					pos,				// relPosition
					ad,					// addData
					null,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					stText				// text
					);
				AddObject(element, comment);
			}


			/// <summary>
			/// Build up a XML &lt;vendorElement&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			/// <param name="bComposer">True for export as composer, false for export as selector.</param>
			private void ExportComposerOrSelectorElement(ICFCElement element, ulong nLocalId, bool bComposer)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				// create the input variables and inout variables
				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inouts = new LList<BoxInOutVariable>();
				if(element.Inputs != null)
				{
					// box inputs
					for(int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if(pin.Direction == PinDirection.In)
						{
							string stName = null;
							if(element.Texts != null && i < element.Texts.Count)
							{
								stName = ((ICFCText)element.Texts[i]).Text;
							}
							if(String.IsNullOrEmpty(stName))
							{
								stName = "In" + (i + 1);
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
			
							ConnectionPointIn cpi = CreateConnectionPointIn(element, 
								(ICFCPin)element.Inputs[i]);
							BoxInputVariable bi = new BoxInputVariable(
								null,			// localId
								stName,			// formalParameter
								bNegated,		// negated
								EdgeModifier.None,	// edge
								storage,		// storage
								false,			// noDesiredExecTime
								cpi				// connectionPointIn	 
								);
							inputs.Add(bi);
						}
					}

					// inouts
					for(int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if(pin.Direction == PinDirection.InOut)
						{
							string stName = null;
							if(element.Texts != null && i < element.Texts.Count)
							{
								stName = ((ICFCText)element.Texts[i]).Text;
							}
							if(String.IsNullOrEmpty(stName))
							{
								stName = "InOut" + (i + 1);
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
			
							ConnectionPointIn cpi = CreateConnectionPointIn(element, 
								(ICFCPin)element.Inputs[i]);
							ConnectionPointOut cpo = new ConnectionPointOut(null, 
								string.Empty, null, null, null, false);
							BoxInOutVariable bio = new BoxInOutVariable(
								null,			// localId
								stName,			// formalParameter
								bNegated,		// negated
								EdgeModifier.None,	// edge
								storage,		// storage
								false,			// noDesiredExecTime
								cpi,			// connectionPointIn
								cpo				// connectionPointOut
								);
							inouts.Add(bio);
						}
					}
				}

				// create the output variables always one BoxOutputVariable
				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if(element.Outputs != null)
				{
					for(int i = 0; i < element.Outputs.Count; i++)
					{
						string stName = null;
						if(element.Texts != null && (element.Inputs.Count + i) < element.Texts.Count)
						{
							stName = ((ICFCText)element.Texts[element.Inputs.Count + i]).Text;
						}
						if(String.IsNullOrEmpty(stName))
						{
							stName = "Out" + (i + 1);
						}

						bool bNegated;
						StorageModifier storage;
						GetFlags((ICFCPin)element.Outputs[i], out bNegated, out storage);

						Position cppos = new Position(0, i);
						ConnectionPointOut cpo = new ConnectionPointOut(cppos, 
							string.Empty, null, null, null, false);
						BoxOutputVariable bo = new BoxOutputVariable(
							null,				// localId
							stName,				// formalParameter
							bNegated,			// negated
							EdgeModifier.None,	// edge
							storage,			// storage
							false,				// noDesiredExecTime
							cpo					// connectionPointOut	 
							);
						outputs.Add(bo);
					}
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				LDictionary<string, XmlDocument> ld = new LDictionary<string,XmlDocument>();

				string stFullText;

				if(bComposer)
				{
					stFullText = string.Empty;
					// A composer's name is the first text after the input texts, while a
					// selector's name is text 0.
					if(element.Texts != null && element.Texts.Count > element.Inputs.Count)
					{
						stFullText = ((ICFCText)element.Texts[element.Inputs.Count]).Text;
					}
					XmlDocument elementtype = new XmlDocument();
					elementtype.AppendChild(elementtype.CreateElement(PLCopenXMLNames.ElementType));
					// The element type entry in the vendor data is what marks this vendor element
					// as a composer or a selector.
					elementtype.DocumentElement.InnerXml = PLCopenXMLNames.ComposerSelectorElementTypeComposer;
					ld[PLCopenXMLNames.NameCFCElementType] = elementtype;

				}
				else
				{
					stFullText = string.Empty;
					if(element.Texts != null && element.Texts.Count > 0)
					{
						stFullText = ((ICFCText)element.Texts[0]).Text;
					}
					XmlDocument elementtype = new XmlDocument();
					elementtype.AppendChild(elementtype.CreateElement(PLCopenXMLNames.ElementType));
					elementtype.DocumentElement.InnerXml = PLCopenXMLNames.ComposerSelectorElementTypeSelector;
					ld[PLCopenXMLNames.NameCFCElementType] = elementtype;
				}

				AddData ad = GetAddData(element, ld, PLCopenXMLNames.VendorElement);

				VendorElement vendorelement = new VendorElement(
					pos,				// relPosition
					ad,					// addData
					stFullText,			// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					inputs,				// inputVariables
					inouts,				// inOutVariables
					outputs				// outputVariables
					);
				AddObject(element, vendorelement);
			}


			/// <summary>
			/// Build up a XML &lt;vendorElement&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportSinkConnectionMarkElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);
				string stName = string.Empty;
				if(element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				// A sink mark exports at most one output, built from its first output pin and
				// named after the mark's text.
				BoxOutputVariable output = null;
				if(element.Outputs.Count > 0)
				{
					bool bNegated = false;
					StorageModifier storage = StorageModifier.None;
					GetFlags((ICFCPin)element.Outputs[0], out bNegated, out storage);
					ConnectionPointOut cpo = new ConnectionPointOut(null, string.Empty, 
						null, null, null, false);
					output = new BoxOutputVariable(
						null,				// localId
						stName,				// formalParameter
						bNegated,			// Negated
						EdgeModifier.None,	// edge
						storage,			// storage
						false,				// noDesiredExecutionTime
						cpo					// connectionPointOut
						); 
				}

				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inouts = new LList<BoxInOutVariable>();
				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if(output != null)
				{
					outputs.Add(output);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				LDictionary<string, XmlDocument> ld = new LDictionary<string,XmlDocument>();
				XmlDocument elementtype = new XmlDocument();
				elementtype.AppendChild(elementtype.CreateElement(PLCopenXMLNames.ElementType));
				// The element type entry in the vendor data marks this vendor element as a sink
				// connection mark.
				elementtype.DocumentElement.InnerXml = PLCopenXMLNames.ComposerSelectorElementTypeSinkConnectionMark;
				ld[PLCopenXMLNames.NameCFCElementType] = elementtype;

				AddData ad = GetAddData(element, ld, PLCopenXMLNames.VendorElement);

				VendorElement vendorelement = new VendorElement(
					pos,				// relPosition
					ad,					// addData
					stName,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					inputs,				// inputVariables
					inouts,				// inOutVariables
					outputs				// outputVariables
					);
				AddObject(element, vendorelement);
			}


			/// <summary>
			/// Build up a XML &lt;vendorElement&gt; element and add it to the CFC elements collection.
			/// </summary>
			/// <param name="element">The element.</param>
			/// <param name="nLocalId">The local id of the element.</param>
			private void ExportSourceConnectionMarkElement(ICFCElement element, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);
				string stName = string.Empty;
				if(element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				// A source mark exports at most one input, built from its first input pin and
				// connected like any other pin.
				BoxInputVariable input = null;
				if(element.Inputs.Count > 0)
				{
					bool bNegated = false;
					StorageModifier storage = StorageModifier.None;
					GetFlags((ICFCPin)element.Inputs[0], out bNegated, out storage);
					ConnectionPointIn cpi = CreateConnectionPointIn(element, 
						(ICFCPin)element.Inputs[0]);
					input = new BoxInputVariable(
						null,				// localId
						stName,				// formalParameter
						bNegated,			// Negated
						EdgeModifier.None,	// edge
						storage,			// storage
						false,				// noDesiredExecutionTime
						cpi					// connectionPointIn
						);
				}

				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inouts = new LList<BoxInOutVariable>();
				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if(input != null)
				{
					inputs.Add(input);
				}

				ulong execOrder = _cfc.GetExecutionOrder(element) + 1;

				LDictionary<string, XmlDocument> ld = new LDictionary<string,XmlDocument>();
				XmlDocument elementtype = new XmlDocument();
				elementtype.AppendChild(elementtype.CreateElement(PLCopenXMLNames.ElementType));
				// The element type entry in the vendor data marks this vendor element as a source
				// connection mark.
				elementtype.DocumentElement.InnerXml = PLCopenXMLNames.ComposerSelectorElementTypeSourceConnectionMark;
				ld[PLCopenXMLNames.NameCFCElementType] = elementtype;

				AddData ad = GetAddData(element, ld, PLCopenXMLNames.VendorElement);

				VendorElement vendorelement = new VendorElement(
					pos,				// relPosition
					ad,					// addData
					stName,				// fullText
					nLocalId,			// localId
					0,					// sizeX
					0,					// sizeY
					null,				// fontStyle
					execOrder,			// peersExecutionOrder	
					inputs,				// inputVariables
					inouts,				// inOutVariables
					outputs				// outputVariables
					);
				AddObject(element, vendorelement);
			}


			/// <summary>
			/// Add a CFC item with its associated graphical element. Removes the item from the pending collection.
			/// </summary>
			/// <param name="item">The CFC item.</param>
			/// <param name="gob">The associated graphical element.</param>
			private void AddObject(ICFCItem item, GraphicalObjectBase gob) 
			{
				_map[item] = gob;
				_cfc.AddObject(gob);
				// Once the object is in _map, later lookups take its local id from there, so the
				// reservation in _pendingObjects is dropped.
				_pendingObjects.Remove(item);
			}

			/// <summary>
			/// Get the negated bool and storage enum from a CFC pin.
			/// </summary>
			/// <param name="pin">The CFC pin to get the information from.</param>
			/// <param name="bNegated">Out parameter that is set according to the negation status of the pin.</param>
			/// <param name="storage">Out parameter that is set according to the storage status of the pin.</param>
			private void GetFlags(ICFCPin pin, out bool bNegated, out StorageModifier storage)
			{
				bNegated = false;
				storage = StorageModifier.None;
				// A null pin keeps the defaults: not negated and storage None.
				if(pin == null)
				{
					return;
				}
				
				bNegated = pin.Negated;
				// Only a pin with HasSetReset can give Set or Reset; every other pin keeps storage
				// None.
				if(pin.HasSetReset)
				{
					if(pin.SetReset == PELTELOR.ElreVia.CFCObject.SetReset.Set)
					{
						storage = StorageModifier.Set;
						return;
					}
					else if(pin.SetReset == PELTELOR.ElreVia.CFCObject.SetReset.Reset)
					{
						storage = StorageModifier.Reset;
						return;
					}
				}
			}

			/// <summary>
			/// Create a PLCopenXML connection point in for an element.
			/// </summary>
			/// <param name="element">The element that is the current pin's owner.</param>
			/// <param name="pin">The pin the item is connected to.</param>
			/// <returns>A connection or expression element.</returns>
			private ConnectionPointIn CreateConnectionPointIn(ICFCElement element, ICFCPin pin)
			{
				// A null pin gives no connection point.
				if(pin == null)
				{
					return null;
				}
				ulong nLocalId = 0;
				string stInput;
				ICFCItem connectedItem = _cfc.GetConnectedItem(pin, out stInput);
				// The y coordinate is the pin's index in Inputs, so the third input pin gets
				// position (0, 2).
				Position cppos = new Position(0, element.Inputs.IndexOf(pin));
				// When no connection leads to the pin, the result is an empty connection point
				// that still carries the pin's position.
				if(connectedItem == null)
				{
					// return an empty connection point in
					return new ConnectionPointIn(cppos,	// relPosition
						null,		// connectionsOrExpression
						null,		// addData
						null		// comment
						);
				}

				GraphicalObjectBase connectedObject;
				_map.TryGetValue(connectedItem, out connectedObject);
				// An item that is neither exported nor reserved gives no connection point at all.
				// This differs from the unconnected case above, which gives an empty one.
				if(connectedObject == null)
				{
					if(!_pendingObjects.TryGetValue(connectedItem, out nLocalId))
					{
						// destination of the connection is missing
						return null;
					}
				}
				else
				{
					nLocalId = connectedObject.LocalId;
				}

				// A pin is only ever fed by a connection; any other connected item yields null.
				if(connectedItem is ICFCConnection)
				{
					// connected item is a connection - this is the default setting:
					// the connected item may also be a graphical element - e.g. a block.
					Connection connection = new Connection(
						null,		// connectionPointOutAction
						null,		// addData
						null,		// comment
						nLocalId,	// refLocalId
						stInput		// formalParameter
						);

					Connections connections = new Connections(
						new LList<Connection> { connection }
						);

					return new ConnectionPointIn(cppos,	// relPosition
						connections,// connectionsOrExpression
						null,		// addData
						null		// comment
						);
				}
				else
				{
					// one type cannot be represented with a PLCopenXML connection point in:
					// a connection to a connector, that is not referenced
					return null;
				}
			}

			/// <summary>
			/// Create a PLCopenXML connection point in for a cfc connection.
			/// </summary>
			/// <param name="cfccon">The cfc connection to create a connection for.</param>
			/// <returns>A connection or expression element.</returns>
			private ConnectionPointIn CreateConnectionPointIn(ICFCConnection cfccon)
			{
				if(cfccon == null)
				{
					return null;
				}
				
				string stInput;
				// For a connection, this returns the element that owns the source pin and sets
				// stInput to that pin's text.
				ICFCItem connectedItem = _cfc.GetConnectedItem(cfccon, out stInput);
				// A connection whose source pin belongs to no element gives no connection point.
				if(connectedItem == null)
				{
					// return an empty connection point in
					return null;
				}
				ulong nLocalId = 0;
				GraphicalObjectBase connectedObject;
				_map.TryGetValue(connectedItem, out connectedObject);
				if(connectedObject == null)
				{
					if(!_pendingObjects.TryGetValue(connectedItem, out nLocalId))
					{
						// destination of the connection is missing
						return null;
					}
				}
				else
				{
					nLocalId = connectedObject.LocalId;
				}

				if(connectedItem is ICFCElement)
				{
					// connected item is an element - this is the default setting:
					// the connected item may also be a connected object - e.g. another connection.
					Connection connection = new Connection(
						null,		// connectionPointOutAction
						null,		// addData
						null,		// comment
						nLocalId,	// refLocalId
						stInput		// formalParameter
						);

					Connections connections = new Connections(
						new LList<Connection> { connection }
						);

					// Connection points of connectors carry no relative position, unlike the
					// connection points of pins.
					return new ConnectionPointIn(null,	// relPosition
						connections,// connectionsOrExpression
						null,		// addData
						null		// comment
						);
				}
				else
				{
					// one type cannot be represented with a PLCopenXML connection point in:
					// a connecting to another connection
					return null;
				}
			}

			/// <summary>
			/// The CFC data the exporter is using.
			/// </summary>
			private CFC _cfc;
			/// <summary>
			/// An export reporter for all messages.
			/// </summary>
			private IPLCopenXMLExportReporter _reporter;

			/// <summary>
			/// Mapping table from ICFCItem to GraphicalObjectBase. A GraphicalObjectBase has a unique id that may be referenced.
			/// </summary>
			private LDictionary<ICFCItem, GraphicalObjectBase>  _map = new LDictionary<ICFCItem, GraphicalObjectBase>();

			/// <summary>
			/// A collection of cfc items along with their reserved local ids that need to be exported.
			/// </summary>
			private LDictionary<ICFCItem, ulong> _pendingObjects = new LDictionary<ICFCItem, ulong>();

			/// <summary>
			/// A list of cfc implementation items that have been visited or are pending to visit.
			/// </summary>
			private LList<long> _acceptedItems = new LList<long>();

			/// <summary>
			/// The CFCBoxElement type.
			/// </summary>
			private readonly Type _boxElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCBOXELEMENT, true);
			/// <summary>
			/// The CFCInputElement type.
			/// </summary>
			private readonly Type _inputElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCINPUTELEMENT, true);
			/// <summary>
			/// The CFCOutputElement type.
			/// </summary>
			private readonly Type _outputElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCOUTPUTELEMENT, true);
			/// <summary>
			/// The CFCLabelElement type.
			/// </summary>
			private readonly Type _labelElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCLABELELEMENT, true);
			/// <summary>
			/// The CFCJumpElement type.
			/// </summary>
			private readonly Type _jumpElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCJUMPELEMENT, true);
			/// <summary>
			/// The CFCReturnElement type.
			/// </summary>
			private readonly Type _returnElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCRETURNELEMENT, true);
			/// <summary>
			/// The CFCCommentElement type.
			/// </summary>
			private readonly Type _commentElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCCOMMENTELEMENT, true);
			/// <summary>
			/// The CFCComposerElement type.
			/// </summary>
			private readonly Type _composerElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCCOMPOSERELEMENT, true);
			/// <summary>
			/// The CFCSelectorElement type.
			/// </summary>
			private readonly Type _selectorElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCSELECTORELEMENT, true);
			/// <summary>
			/// The CFCSinkConnectionMarkElement type.
			/// </summary>
			private readonly Type _sinkConnectionMarkElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCSINKCONNECTIONMARKELEMENT, true);
			/// <summary>
			/// The CFCSourceConnectionMarkElement type.
			/// </summary>
			private readonly Type _sourceConnectionMarkElementType = ComponentManager.Singleton.GetPlugInType(
				CFCImplementationPartFactory.GUID_CFCSOURCECONNECTIONMARKELEMENT, true);
		}

		/// <summary>
		/// Used by the export visitor: the next candidate for a new local id.
		/// </summary>
		private ulong _nNextLocalIdCandidate;

		/// <summary>
		/// The CFC implementation object when using the export constructor.
		/// </summary>
		private ICFCImplementationObject _implObj;

		/// <summary>
		/// Internal collection of all graphical elements.
		/// </summary>
		private LList<GraphicalObjectBase> _objects = new LList<GraphicalObjectBase>();

		/// <summary>
		/// Hash table to access objects by their local id.
		/// </summary>
		private LDictionary<ulong, GraphicalObjectBase> _table = new LDictionary<ulong, GraphicalObjectBase>();
	}
}
