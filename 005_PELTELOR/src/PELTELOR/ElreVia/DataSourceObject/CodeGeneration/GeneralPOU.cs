/*
 * Provides the shared machinery for code units that have an interface and a body, such as
 * programs, functions, function blocks and methods. Runtime checks and data-server visibility are
 * kept as entries in the inherited attribute collection, and the constructor turns checks off and
 * hides the unit by default. CreatePou assembles the language-model POU: it makes sure a body
 * exists, builds the interface from the collected variables, and then copies the message guid, the
 * online-change flag and any slot numbers that were set. Subclasses supply the operator and may
 * edit the declaration in OnInterfaceCreated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    abstract class GeneralPOU : BasePOU
    {
        internal GeneralPOU(string name, Guid lmGuid)
            : base(name, lmGuid)
        {
            RuntimeChecks = false;
            DataServerHidden = true;
        }

        private static readonly Attribute NO_CHECK_ATTR = new Attribute(CompileAttributes.ATTRIBUTE_NO_CHECK);
        private static readonly Attribute DATASERVER_HIDE_ATTR = new Attribute("conditionalshow", "dataserver_coredev");

        internal bool RuntimeChecks
        {
            // Checks count as enabled exactly when the no-check attribute is absent.
            get { return !_attributes.Contains(NO_CHECK_ATTR); }
            set
            {
                if (value)
                    _attributes.Remove(NO_CHECK_ATTR);
                else
                    AddAttribute(NO_CHECK_ATTR);
            }
        }

        internal bool DataServerHidden
        {
            get { return _attributes.Contains(DATASERVER_HIDE_ATTR); }
            set
            {
                if (value)
                    _attributes.Add(DATASERVER_HIDE_ATTR);
                else
                    _attributes.Remove(DATASERVER_HIDE_ATTR);
            }
        }

        /// <summary>
        /// A value of -1 means unset: CreatePou copies a slot only when it is zero or more, and
        /// otherwise leaves the POU's own value in place.
        /// </summary>
        private int _onlineChangeSlot = -1;
        internal int OnlineChangeSlot
        {
            get { return _onlineChangeSlot; }
            set { _onlineChangeSlot = value; }
        }

        private int _downloadSlot = -1;
        internal int DownloadSlot
        {
            get { return _downloadSlot; }
            set { _downloadSlot = value; }
        }

        internal ISequenceStatement2 AssureImplementation(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            // An empty body is created on first use, so CreatePou never assigns a null body, even
            // if Implementation was never set or was set to null.
            if (_implementation == null)
            {
                _implementation = lmBuilder.CreateSequenceStatement(null);
            }
            return _implementation;
        }

        internal ISequenceStatement2 Implementation
        {
            get { return _implementation; }
            set { _implementation = value; }
        }

        private ISequenceStatement2 _implementation;

        private ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");

            // initialize all variable declarations from blocks
            // generate first
            List<IVariableDeclarationListStatement> lists = new List<IVariableDeclarationListStatement>();
            foreach (PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable var in _variables)
            {
                ISequenceStatement declStmt = GetVariableDeclaration(lmBuilder, var);
                // Each variable gets its own declaration list that carries that variable's
                // VarType, so variables of different kinds can sit side by side in one interface.
                IVariableDeclarationListStatement list = lmBuilder.CreateVariableDeclarationListStatement(null, var.VarType, declStmt);
                lists.Add(list);
            }

            // now create our POU declaration, add the var decl list statements
            IPOUDeclarationStatement pou = lmBuilder.CreatePOUDeclarationStatement(null, GetPOUOperator(), Name);

            Debug.Assert(pou != null, "pou != null");
            pou.DeclarationLists = lists;

            // The hook runs after the declaration lists are set and before the declaration is
            // wrapped, so a return type or extends list set there ends up in the interface.
            OnInterfaceCreated(pou);

            return CreateDeclaration(lmBuilder, pou);
        }

        protected virtual void OnInterfaceCreated(IPOUDeclarationStatement decl)
        {
        }

        internal ILMPOU CreatePou(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            ILMPOU fb = lmBuilder.CreatePou(Name, LanguageModelGuid);
            AssureImplementation(lmBuilder);
            fb.Body = _implementation;
            fb.Interface = GenerateInterface(lmBuilder);
            fb.MessageGuid = MessageGuid;
            fb.InhibitOnlineChange = InhibitOnlineChange;
            if (_onlineChangeSlot >= 0)
                fb.OnlineChangeSlot = _onlineChangeSlot;
            if (_downloadSlot >= 0)
                fb.DownloadSlot = _downloadSlot;

            return fb;
        }

        protected abstract Operator GetPOUOperator();
    }
}
