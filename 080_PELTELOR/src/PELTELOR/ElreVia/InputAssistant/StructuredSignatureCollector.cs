/*
 * Builds the input assistant's selection tree from compiled signatures. Each accepted signature
 * becomes a signature or property item. That item is placed either under a chain of structuring
 * items that mirrors its ancestor nodes in the project tree, or at the root. Accept sends a
 * signature to InsertSignatureItem or InsertPropertyItem once a project tree node is found, and
 * handles generated signatures that have no node itself. InsertVariables fills an item with the
 * signature's variables, InsertStructuringItem builds and reuses the parent chain, and
 * InsertItemToRoot groups root entries under one namespace item per library path. The two
 * dictionaries live across Accept calls, so a node or library reached again maps to the item
 * already built for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

using M = PELTELOR.ElreVia.Core.LanguageModel;
using PO = PELTELOR.ElreVia.PlcLogicObject;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InputAssistant
{

	internal class StructuredSignatureCollector : SignatureCollector
	{
		/// <summary>
		/// Keyed by project handle plus object guid of a project tree node. It holds structuring
		/// items and the signature or property items placed beneath them, so a node reached again
		/// reuses its existing item.
		/// </summary>
		private LDictionary<IntPlusGuid, IInputAssistantItem> _items = new LDictionary<IntPlusGuid,IInputAssistantItem>();
		/// <summary>
		/// One namespace item per library path, created on the first root insertion from that
		/// library and reused afterwards.
		/// </summary>
		private LDictionary<string, IInputAssistantItem> _namespaceItems = new LDictionary<string,IInputAssistantItem>();
		
		public StructuredSignatureCollector(ISelector selector, InputAssistantScope iasScope, bool bSort)
			: base(selector, iasScope, bSort)
		{
		}

		/// <summary>
		/// Every pre-compile context is let through; filtering happens per signature in the
		/// overload below.
		/// </summary>
		protected override bool Accept(IAPreCompileContext iapcc)
		{
			return true;
		}

		/// <summary>
		/// Returns true whenever a project tree node was found for the signature, even if the
		/// insert then rejects the item. Generated signatures without a node may still be inserted,
		/// yet the method returns false for them.
		/// </summary>
		protected override bool Accept(IAPreCompileContext iapcc, M.ISignature signature, M.ISignature signParent, string stQualifier)
		{
			IPreCompileContext pcc = iapcc.PCC;

			// Hier alle im GUI unerwünschten signaturen ausfiltern
			if (!CheckSignature(pcc, signature, signParent))
				return false;

			// Object mit der Signatur finden. Das kann graph, ein poe-file, dev-file sein
			ISVNode node = _iasScope.GetSVNode(signature, signParent);
			// Without a node, only signatures carrying the generated_intellisense_item attribute
			// get an entry, and only if no sub-signature callback is set. The entry shows OrgName
			// as both its display name and its combined name.
			if (node == null)
			{
				// für generierte Signaturen ohne SVNode soll InputAssistent-Eintrag nur gebildet werden, wenn
				// kein subSignatureCallback gesetzt ist
				if (signature.HasAttribute("generated_intellisense_item") &&
					Selector.subSignatureCallback == null)
				{
					IGeneratedCodeInputAssistantItemProvider iasProvider = null;

					bool bSignaturesSelectable = true;
					if (Selector != null)
						bSignaturesSelectable = Selector.GetFlag(SelectorFlags.SignaturesSelectable);

					// Item mit Icon "signature" bauen
					SignatureInputAssistantItem signatureItem = new SignatureInputAssistantItem(_iasScope, _iapccTopLevel,
						signature, null, signature.OrgName, signature.OrgName, bSignaturesSelectable);

					// Set when the provider guid cannot be parsed or the instance creation throws;
					// the item then gets the unknown-item icon. A component that does not
					// implement the provider interface makes the cast yield null without throwing,
					// which leaves the default signature icon.
					bool bUnknownItemProvider = false;
					try
					{
						string stInputAssistantProviderGuid = signature.GetAttributeValue("generated_intellisense_item");
						if (!string.IsNullOrEmpty(stInputAssistantProviderGuid))
						{
							// Guid ist in den Signaturen als String ohne geschweifte Klammern gespeichert 
							Guid inputAssistantProvider = new Guid("{" + stInputAssistantProviderGuid + "}");

							// ergänzende Icons und Dokumentation planen
							iasProvider = ComponentManager.Singleton.CreateInstance(inputAssistantProvider)
								as IGeneratedCodeInputAssistantItemProvider;
							if (iasProvider != null)
							{
								// Item mit allgemeinem Icon ergänzen
								signatureItem.SetIcon(iasProvider.SmallIcon);
								signatureItem.SetHtmlDocumentation(iasProvider.GetHtmlDocumentation(signature.OrgName));
								signatureItem.Origin = iasProvider.Provider;
							}
						}
					}
					catch
					{
						bUnknownItemProvider = true;
					}
					if (bUnknownItemProvider)
					{
						signatureItem.SetIcon(SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
							"PELTELOR.ElreVia.InputAssistant.Resources.UnknownItemSmall.ico"));
					}

					// Generated items always go to the root, or under the root's library
					// namespace, because no node exists to derive a parent from. Variables are
					// added only afterwards, so the item stays in the tree even if it ends up
					// without children.
					InsertItemToRoot(iapcc, signatureItem);

					// Veränderliche der Signatur einsortieren
					if (Selector.variableCallback != null)
						InsertVariables(signatureItem, iapcc, signature, stQualifier, iasProvider);
				}
			}
			else
			{
				// Defaults to the node's own parent in the project tree. When the signature names
				// a parent object other than signParent, signParent's own node is used instead, so
				// the item is grouped under the parent being browsed.
				ISVNode svNodeParent = node.Parent;
				if (signParent != null && signature.ParentObjectGuid != Guid.Empty &&
					signature.ParentObjectGuid != signParent.ObjectGuid)
					svNodeParent = _iasScope.GetSVNode(signParent, signParent);
 
				// Property accessors take a separate path. The result of either insert is ignored,
				// so a rejected item still counts as accepted.
				if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
					InsertPropertyItem(iapcc, signature, signParent, node, svNodeParent, stQualifier);
				else
				{
					InsertSignatureItem(iapcc, signature, node, svNodeParent, stQualifier);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds one item for a property from one of its accessor signatures. It returns null when
		/// the property is not found, hidden, has both accessors implemented in a library, or has
		/// no variables, and returns the existing item when the node is already registered.
		/// </summary>
		private InputAssistantItemBase InsertPropertyItem(IAPreCompileContext iapcc, M.ISignature signature, M.ISignature signParent, 
			ISVNode svNode, ISVNode svNodeParent, string stQualifier)
		{
			Debug.Assert(svNode != null);
			Debug.Assert(signature != null);
			Debug.Assert(stQualifier != null);

			IPreCompileContext pcc = iapcc.PCC;

			// zunächst das Property finden
			string stPropertyName = signature.OrgName.Replace("__get", "");
			stPropertyName = stPropertyName.Replace("__set", "");
			IIdentifierInfo[] iis = pcc.GetIdentifierInfo(signature.ParentObjectGuid, stPropertyName);
			// Missing or ambiguous lookups give up; exactly one identifier is required.
			if (iis == null || iis.Length != 1)
				return null;
			IVariable variable = iis[0].Variable;
			if (variable == null)
				return null;
			if (!variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
				return null;

			// versteckte Properties ausfiltern
			if (VisibilityUtil.IsHiddenVariable(variable, GUIHidingFlags.StInputAssistant))
				return null;

			// eventuell konfigurierte Methoden prüfen
			if (!string.IsNullOrEmpty(signature.LibraryPath))
			{
				// Only for signatures from a library: accessors among the sub-signatures are
				// matched case-insensitively and counted only when implemented.
				ISignature[] methods = pcc.GetSubSignatures(signature.ObjectGuid);
				string stGet = "__get" + variable.OrgName;
				string stSet = "__set" + variable.OrgName;
				bool foundGet = false;
				bool foundSet = false;
				int found = 0;
				for (int i = 0; i < methods.Length; i++)
				{
					if (string.Equals(methods[i].OrgName, stGet, StringComparison.OrdinalIgnoreCase))
					{
						if (methods[i].GetFlag(SignatureFlag.Implemented))
						{
							foundGet = true;
							found++;
						}
					}
					else if (string.Equals(methods[i].OrgName, stSet, StringComparison.OrdinalIgnoreCase))
					{
						if (methods[i].GetFlag(SignatureFlag.Implemented))
						{
							foundSet = true;
							found++;
						}
					}

					// Two implemented accessors end the search early.
					if (2 <= found)
						break;
				}
				// With both a getter and a setter implemented no item is built; one or none lets
				// the property through.
				if (foundGet)
				{
					if (foundSet)
						return null;
				}
			}

			// For transitions the item is named after the accessor's own node, otherwise after the
			// parent node chosen in Accept.
			bool transition = signature.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION);
			IntPlusGuid g = new IntPlusGuid(svNode.ProjectHandle, svNode.ObjectGuid);
			ISVNode node = null;
			if (transition)
				node = svNode;
			else
				node = svNodeParent;

			Debug.Assert(node != null);

			string stName = node.Name;
			string stCombinedName = (stQualifier.Length > 0) ? stQualifier + "." + stName : stName;
			PropertyInputAssistantItem propertyItem = new PropertyInputAssistantItem(_iasScope, _iapccTopLevel,
				signature, node, stName, stCombinedName, true, transition);

			// Built from svNode exactly like g, so the check below and the registration further
			// down use the same entry.
			IntPlusGuid g2 = new IntPlusGuid(svNode.ProjectHandle, svNode.ObjectGuid);
			// If an item is already registered for the property's own node, that item is returned
			// and the new one is discarded.
			if (_items.ContainsKey(g2))
				return _items[g2] as InputAssistantItemBase;

			//Veränderliche der Signatur einsortieren
			if (Selector.variableCallback != null)
			{
				InsertVariables(propertyItem, iapcc, signature, stQualifier, null);
				// When a variable filter is set, a property with no variable passing it is
				// dropped.
				if (propertyItem.ItemCount == 0)
					return null;
			}

			// A property that is not top-level hangs under the structuring chain of the chosen
			// node's parent and is registered in _items. A top-level property goes to the root
			// without registration.
			bool bTopLevel = _iasScope.IsTopLevel(pcc, signature, _signCurrent, true);
			if (!bTopLevel && node.Parent != null)
			{
				InputAssistantItemBase iasParent = InsertStructuringItem(iapcc, node.Parent);
				_items[g] = propertyItem;
				iasParent.AddItem(propertyItem);
			}
			else
			{
				InsertItemToRoot(iapcc, propertyItem);
			}

			return propertyItem;
		}

		/// <summary>
		/// Decides whether an ancestor node may act as a grouping level. Folders and nodes without
		/// a meta object stub always qualify; other nodes qualify only if their object type derives
		/// from none of the selector's excluded types.
		/// </summary>
		private bool IsStructuringNode(ISVNode svNode)
		{
			if (svNode.IsFolder == true)
			{
				return true;
			}
			IMetaObjectStub metaObjStub = svNode.GetMetaObjectStub();
			if (metaObjStub == null)
			{
				return true;
			}
			if (Selector.typesToExclude != null)
			{
				foreach (Type type in Selector.typesToExclude)
				{
					// IsAssignableFrom also matches subclasses and implementations of an excluded
					// type.
					if (type.IsAssignableFrom(metaObjStub.ObjectType))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when TestIfEmpty meets results already collected or when the variable
		/// filter leaves the item empty; otherwise the item is placed and returned.
		/// </summary>
		private InputAssistantItemBase InsertSignatureItem(IAPreCompileContext iapcc, M.ISignature signature,
			ISVNode svNode, ISVNode svNodeParent, string stQualifier)
		{
			Debug.Assert(svNode != null);
			Debug.Assert(signature != null);
			Debug.Assert(stQualifier != null);

			IntPlusGuid g = new IntPlusGuid(svNode.ProjectHandle, svNode.ObjectGuid);
			string stName = signature.OrgName;
			string stCombinedName = (stQualifier.Length > 0) ? stQualifier + "." + stName : stName;

			// Without a variable filter, signatures are always selectable; with one, the
			// SignaturesSelectable flag decides.
			bool bSignaturesSelectable = true;
			if (Selector != null)
				bSignaturesSelectable = Selector.variableCallback == null ||
					Selector.GetFlag(SelectorFlags.SignaturesSelectable);

			// Item mit Icon "signature" bauen
			SignatureInputAssistantItem signatureItem = new SignatureInputAssistantItem(_iasScope, _iapccTopLevel,
				signature, null, stName, stCombinedName, bSignaturesSelectable);

			// With TestIfEmpty set, once HasItems reports content, further signatures are not
			// inserted.
			if (Selector.GetFlag(SelectorFlags.TestIfEmpty))
			{
				if (HasItems())
					return null;
			}

			IPreCompileContext pcc = iapcc.PCC;
			//Veränderliche der Signatur einsortieren
			if (Selector.variableCallback != null)
			{
				InsertVariables(signatureItem, iapcc, signature, stQualifier, null);
				// The item is kept only if at least one variable was added to it.
				if (signatureItem.ItemCount == 0)
					return null;
			}

			bool bIOConfigGVL = Common.IsIOConfigGVL(signature);

			// Typisch für IO-Config-Tree im GVL: im IO-Config-Tree übergeordnetes Element ist Teil der Deklaration
			// ==> Positionierung direkt im Hauptzweig des Auswahlbaums
			if (bIOConfigGVL && Selector.GetFlag(SelectorFlags.UseStructuringNames))
			{
				// In IO config lists the parent logic object is skipped, so the item sits directly
				// under the node above it. Clearing the flag then routes the item through the
				// structuring branch below.
				if (svNodeParent != null && typeof(PO.IPlcLogicObject).IsAssignableFrom(svNodeParent.ObjectType))
					svNodeParent = svNodeParent.Parent;
				bIOConfigGVL = false;
			}

			// sammle die Signaturen innerhalb der Strukturierungsknoten
			if (svNodeParent != null && !bIOConfigGVL && Common.IsCallableChildMethod(signature, _signCurrent) == false)
			{
				// Reached only when a parent node exists, the item is not an IO config list
				// without structuring names, and it is not a callable child method of the current
				// signature. Top-level signatures with a parent object are also added to the root,
				// so they appear twice.
				InputAssistantItemBase iasParent = InsertStructuringItem(iapcc, svNodeParent);
				_items[g] = signatureItem;
				iasParent.AddItem(signatureItem);

				// ergänze die Signaturen am Hauptzweig des Auswahlbaums
				if (_iasScope.IsTopLevel(pcc, signature, _signCurrent, true) && signature.ParentObjectGuid != Guid.Empty)
					InsertItemToRoot(iapcc, signatureItem);
			}
			else
			{
				// alle die verbleiben am Hauptzweig des Auswahlbaums anzeigen
				InsertItemToRoot(iapcc, signatureItem);
			}

			return signatureItem;
		}

		/// <summary>
		/// Adds one item for each variable of the signature that passes the selector's callback.
		/// Top-level signatures put their variables straight at the root; the others nest them
		/// under the given item.
		/// </summary>
		private void InsertVariables(InputAssistantItemBase item, IAPreCompileContext iapcc,
			M.ISignature signature, string stQualifier, IGeneratedCodeInputAssistantItemProvider generatedCodeInputAssistantItemProvider)
		{
			IPreCompileContext pcc = iapcc.PCC;

			bool bTopLevel = _iasScope.IsTopLevel(pcc, signature, _signCurrent, false);

			IVariable2[] variables = _iasScope.GetAllVariables(signature, pcc.ApplicationGuid);
			string stPOUType = signature.POUType.ToString();
			bool bIOConfigGVL = Common.IsIOConfigGVL(signature);
			if (variables != null && variables.Length > 0)
			{
				foreach (IVariable variable in variables)
				{
					IType type = variable.Type;
					if (type == null) continue;

					// The callback receives the signature twice; a false result drops the
					// variable.
					if (!Selector.variableCallback(iapcc.PCC, signature, variable, signature))
						continue;

					string orgName = variable.OrgName;
					bool bMethodOrAction = false;

					// Property: get_Accessor oder set_Accessor gleiche Ausblendkriterien anwenden
					if (bTopLevel && variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
					{
						// A top-level property variable is skipped when its first accessor with an
						// exactly matching name is top-level or implemented, and also derived from
						// this signature.
						List<M.ISignature> lstSignatures = _iasScope.GetAllSubSignatures(signature, pcc);
						if (lstSignatures != null && lstSignatures.Count > 0)
						{
							foreach (M.ISignature subSignature in lstSignatures)
							{
								if (subSignature.OrgName == "__get" + orgName || subSignature.OrgName == "__set" + orgName)
								{
									bMethodOrAction = ((subSignature.GetFlag(SignatureFlag.IsTopLevel) ||
										subSignature.GetFlag(SignatureFlag.Implemented)) && Common.IsDerived(pcc, subSignature, signature));
									break;
								}
							}
						}
					}
					if (bMethodOrAction)
						continue;

					// 1. bTopLevel: Eintrag unterhalb des Bibliothekseintrages standardmäßig
					// 2. Eintrag in üblicher Baumhierarchie
					string stCombinedName;
					// Example: qualifier "Lib", signature "FB" and variable "x" give "Lib.FB.x";
					// without a qualifier the result is "FB.x", and a top-level variable keeps
					// just "x".
					if (bTopLevel)
						stCombinedName = orgName;
					else if (stQualifier.Length > 0)
						stCombinedName = stQualifier + "." + signature.OrgName + "." + orgName;
					else
						stCombinedName = signature.OrgName + "." + orgName;

					bool structured = Common.IsStructured(variable.Type);
					bool bAllowedType = IsAllowedType(pcc, variable.Type, Selector);
					// For instance calls only structured, callable types remain. Program and
					// FunctionBlock instances, or any instance when SubSignaturesOnly is set, are
					// still listed but marked not allowed.
					if (Selector.GetFlag(SelectorFlags.InstanceCalls))
					{
						// Exact Instanz Aufrufe gibt es nur für Intanzen von strukturierten Typen
						if (!structured)
							continue;

						// Interface ist allowed, aber nicht calllable
						bool derefable = false;
						if (!IsCallable(pcc, type, Selector, out derefable))
							continue;
						// Exact Instanz Aufruf
						if (type.Class == TypeClass.Program || type.Class == TypeClass.FunctionBlock || Selector.GetFlag(SelectorFlags.SubSignaturesOnly))
							bAllowedType = false;
					}
					// Eintrag erzeugen
					VariableInputAssistantItem ai_variable = new VariableInputAssistantItem(_iapccTopLevel, variable, orgName, stCombinedName,
						bAllowedType, signature, Selector, structured);

					// IO config variables take their origin from their source position.
					if (bIOConfigGVL)
						ai_variable.Origin = Common.FindOriginBySourcePosition(pcc, variable);

					// optional ergänzende Icons und Dokumentation vom InputAssistantItemProvider planen
					if (generatedCodeInputAssistantItemProvider != null)
					{
						Icon embeddedIcon = generatedCodeInputAssistantItemProvider.GetEmbeddedItemIcon(orgName, signature.OrgName);
						if (embeddedIcon != null)
						{
							ai_variable.SetIcon(embeddedIcon);
						}
						string stEmbeddedHtmlDocumentation = generatedCodeInputAssistantItemProvider.GetEmbeddedItemHtmlDocumentation(orgName, signature.OrgName);
						if (!string.IsNullOrEmpty(stEmbeddedHtmlDocumentation))
						{
							ai_variable.SetHtmlDocumentation(stEmbeddedHtmlDocumentation);
						}
					}

					// Top-level variables bypass the given item, which may leave it empty so that
					// the signature and property paths then discard it.
					if (bTopLevel)
						InsertItemToRoot(iapcc, ai_variable);
					else
						item.AddItem(ai_variable);
				}
			}
		}

		/// <summary>
		/// Returns the grouping item for a node, creating it and, recursively, its ancestors on
		/// first use.
		/// </summary>
		private InputAssistantItemBase InsertStructuringItem(IAPreCompileContext iapcc, ISVNode svNode)
		{
			Debug.Assert(svNode != null);

			IPreCompileContext pcc = iapcc.PCC;
			IntPlusGuid g = new IntPlusGuid(svNode.ProjectHandle, svNode.ObjectGuid);

			// wenn StructuringItem bereits geführt, dann dieses zurückgeben
			if (_items.ContainsKey(g))
				return _items[g] as InputAssistantItemBase;

			bool inLibrary = !string.IsNullOrEmpty(pcc.LibraryPath);
			InputAssistantItemBase item = new StructuringInputAssistantItem(_iasScope, svNode, inLibrary);
			// Registered before the parent chain is built, so later lookups for this node find it.
			_items[g] = item;

			// nächsten übergeordneten Strukturierungsknoten suchen
			ISVNode svNodeParent = svNode.Parent;
			// Ancestors rejected by IsStructuringNode, such as a node whose object type is
			// excluded, are skipped; the nearest qualifying ancestor becomes the parent.
			while (svNodeParent != null && IsStructuringNode(svNodeParent) == false)
				svNodeParent = svNodeParent.Parent;

			if (svNodeParent != null)
			{
				// The recursion stops at an already registered ancestor, or at the top of the
				// tree, where the chain is attached to the root.
				InputAssistantItemBase iasParent = InsertStructuringItem(iapcc, svNodeParent);
				iasParent.AddItem(item);
			}
			else
			{
				InsertItemToRoot(iapcc, item);
			}

			return item;
		}

		/// <summary>
		/// Outside a library, items go directly into the results; inside one, they are grouped
		/// under that library's namespace item.
		/// </summary>
		private void InsertItemToRoot(IAPreCompileContext iapcc, IInputAssistantItem item)
		{
			IPreCompileContext pcc = iapcc.PCC;
			Debug.Assert(pcc != null);
			Debug.Assert(item != null);

			if (string.IsNullOrEmpty(pcc.LibraryPath))
			{
				AddResult(item);
			}
			else
			{
				string ns = _iasScope.GetNamespaceOfLibrary(pcc);

				InputAssistantItemBase iasNamespace = null;

				// The namespace item is added to the results only when first created; later items
				// from the same library path just join it.
				if (_namespaceItems.ContainsKey(pcc.LibraryPath))
					iasNamespace = _namespaceItems[pcc.LibraryPath] as InputAssistantItemBase;
				if (iasNamespace == null)
				{
					iasNamespace = new NamespaceInputAssistantItem(iapcc, ns);
					AddResult(iasNamespace);
					_namespaceItems[pcc.LibraryPath] = iasNamespace;
					Debug.Assert(iasNamespace != null);
				}

				iasNamespace.AddItem(item);
			}
		}
	}
}
