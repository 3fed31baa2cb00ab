/*
 * Serves as the base for the element creators: subclasses gather settings through properties, and
 * this class turns them into a GenericVisualElem. CreateVisualElement either initialises a fresh
 * element of the subclass's TypeName or copies a template set through
 * GenericVisualElemToDuplicate. It then calls the subclass's SetVisualElementMembers, attaches the
 * registered input actions and configures the matching complex inputs. The static helpers here are
 * what the helper creators call to write and read element members by path, while Fill goes the
 * other way, letting the creators from GetUnderlyingCreators load their state from an existing
 * element.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElem.ElementCreation.ComplexInputs;


namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common
{
    abstract class AbstractVisualElemCreator: IVisualElemCreator3, ICreatorFillingFromElement
    {
        #region Inner types
        /// <summary>
        /// Wraps one element in a GenericObject2 so it can be passed to the archive writer's Save
        /// and come back from the reader's Load while a template is being copied.
        /// </summary>
        [StorageVersion("3.4.2.0")]
        [TypeGuid("{D315CF3E-E9D2-4010-B0CA-A22424D5F6F9}")]
        internal class VisualElementWrapper: GenericObject2
        {
            [DefaultDuplication(DuplicationMethod.Deep)]
            [DefaultSerialization("Elem")]
            [StorageVersion("3.4.2.0")]
            GenericVisualElem _elem;
            
            public VisualElementWrapper()
            {
            }

            internal VisualElementWrapper(GenericVisualElem elem)
            {
                _elem = elem;
            }


            internal GenericVisualElem VisualElement
            {
                get
                {
                    return _elem;
                }
            }
        }

        /// <summary>
        /// Init data for a fresh element: it carries the type name, instance name and owner GUID,
        /// reports no signature and no sub-element type, and asks for default initialisation.
        /// </summary>
        sealed class VisualElemInitData: IVisualElemInitData2
        {
            string _stInstanceName;
            string _stTypeName;
            Guid _gdOwningObject;

            internal VisualElemInitData(string stTypeName, string stInstanceName, Guid gdOwningObject)
            {
                _stTypeName = stTypeName;
                _stInstanceName = stInstanceName;
                _gdOwningObject = gdOwningObject;
            }

            #region IVisualElemInitData Members

            public string TypeName
            {
                get { return _stTypeName; }
            }

            public PELTELOR.ElreVia.Core.LanguageModel.ISignature Signature
            {
                get { return null; }
            }

            public string Identifier
            {
                get { return _stInstanceName; }
            }

            public Guid OwningObjectGuid
            {
                get { return _gdOwningObject; }
            }

            public bool InitByDefault
            {
                get { return true; }
            }

            public ISubElementType SubElementType
            {
                get { return null; }
            }

            #endregion

        }

        #endregion



        #region IVisualElemCreator Members

        public IVisualElem CreateVisualElement(string stInstanceName)
        {
            GenericVisualElem genericVisualElem = null;

            // No template is set, so a new element is built from TypeName; the owner GUID stays
            // Guid.Empty when no editor context was assigned.
            if (_genericVisualElemToDuplicate == null)
            {
                genericVisualElem = new GenericVisualElem();
                Guid gdOwningObject = Guid.Empty;
                if (_editorContext != null)
                {
                    gdOwningObject = _editorContext.ObjectGuid;
                }

                genericVisualElem.Init(new VisualElemInitData(TypeName, stInstanceName, gdOwningObject));
            }
            else
            {
                // A template is set: it is duplicated, the duplicate is saved into an in-memory
                // archive and loaded back, and the element read from the stream is the one
                // returned, after it gets the new instance name.
                MemoryStream ms = new MemoryStream();
                IArchiveWriter aw = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_ARCHIVE_WRITER);
                aw.Initialize(ms, UnicodeEncoding.Unicode);

                VisualElementWrapper wrapper = new VisualElementWrapper((GenericVisualElem)_genericVisualElemToDuplicate.Duplicate());
                aw.Save(wrapper);

                // Rewinds so the reader starts at the first byte the writer produced; without
                // this, Load would start reading at the end of the stream.
                ms.Seek(0, SeekOrigin.Begin);
                IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_ARCHIVE_READER);
                reader.Initialize(ms);
                wrapper = (VisualElementWrapper)reader.Load();
                genericVisualElem = wrapper.VisualElement;
                genericVisualElem.InstanceName = stInstanceName;
                ms.Close();
            }
            // Explicitly set values are applied after init or copying, so they override whatever
            // the template or default initialisation put there.
            SetVisualElementMembers(genericVisualElem);
            // For each registered event, CreateInputAction is called on its creators in list
            // order, and the resulting array is added to the element's configured inputs under the
            // event name.
            if (0 < _inputActions.Count)
            {
                var configuredInputs = genericVisualElem.ConfiguredInputs;
                foreach (var inputAction in _inputActions)
                {
                    string stInputEventName = inputAction.Key;
                    List<IInputActionCreator> inputActionCreators = inputAction.Value;
                    IInputAction[] inputActions = new IInputAction[inputActionCreators.Count];
                    for (int i = 0; i < inputActionCreators.Count; i++)
                    {
                        inputActions[i] = inputActionCreators[i].CreateInputAction();
                    }
                    configuredInputs.Add(stInputEventName, inputActions);
                }
            }
            // Complex inputs are configured only when the element already has some. A registered
            // creator is used only if it derives from AbstractComplexInputCreator, its
            // ImplementationName is a key of AllComplexInputs and that entry is a ComplexInput;
            // anything else is skipped without error.
            var ci = genericVisualElem.AllComplexInputs;
            if ((ci != null) && (0<ci.Count))
            {
                foreach (var i in _complexInputs.Values)
                {
                    if (i is AbstractComplexInputCreator)
                    {
                        AbstractComplexInputCreator c = (AbstractComplexInputCreator)i;
                        if (ci.ContainsKey(i.ImplementationName))
                        {
                            object o = ci[i.ImplementationName];
                            if (o is ComplexInput)
                            {
                                ComplexInput inp = (ComplexInput)o;
                                c.configureComplexInput(inp);
                            }
                        }
                    }
                }
            }


            return genericVisualElem;
        }

        #endregion
        #region Internal methods
        /// <summary>
        /// Null values are skipped, so no member is fetched or changed for them; otherwise the
        /// member is fetched by path with the value passed along, and then assigned.
        /// </summary>
        internal static void SetVisualElementMember(GenericVisualElem genericVisualElem, string stPath, object value)
        {
            if (value != null)
            {
                IVisualElemMember member = genericVisualElem.GetVisualElemMember(stPath, true, value);
                member.Value = value;
            }
        }

        /// <summary>
        /// Returns 0 when no member exists at the path, so callers cannot tell a missing member
        /// from a stored zero; otherwise the value is converted through TypeSafeInteger.
        /// </summary>
        internal static int GetNumericVisualElementMemberValueAsInt(GenericVisualElem genericVisualElem, string stPath)
        {
            Debug.Assert(genericVisualElem != null, "genericVisualElem != null");

            IVisualElemMember member = genericVisualElem.GetVisualElemMember(stPath, false, null);
            if (member == null)
            {
                return 0;
            }
            TypeSafeInteger result = new TypeSafeInteger(member.Value);
            return result.AsInt;
        }

        /// <summary>
        /// Colours are stored as a one-item list holding the ARGB value as UInt32; for example
        /// Color.Red has a ToArgb() of -65536, which becomes 4294901760.
        /// </summary>
        internal static void SetColor(GenericVisualElem genericVisualElem, string stPath, Color color)
        {
            ArrayList cval = new ArrayList();
            cval.Add((UInt32)color.ToArgb());
            SetVisualElementMember(genericVisualElem, stPath, cval);
        }

        /// <summary>
        /// A null font writes nothing. The list holds the name, the size, the style as UInt32, the
        /// GDI character set and the colour's ARGB value as a signed int, in that order.
        /// </summary>
        internal static void SetFont(GenericVisualElem genericVisualElem, string stPath, Font font, Color color)
        {
            if (font != null)
            {
                ArrayList val = new ArrayList();
                val.Add(font.Name);
                val.Add(font.Size);
                val.Add((UInt32)font.Style);
                val.Add(font.GdiCharSet);
                val.Add(color.ToArgb());
                SetVisualElementMember(genericVisualElem, stPath, val);
            }
        }
        /// <summary>
        /// Named style fonts are stored as a one-item list holding the style object itself.
        /// </summary>
        internal static void SetFont(GenericVisualElem genericVisualElem, string stPath, INamedStyleFont styleFont)
        {
            ArrayList val = new ArrayList();
            val.Add(styleFont);
            SetVisualElementMember(genericVisualElem, stPath, val);
        }


        /// <summary>
        /// bConfigured is true only when the member exists and its value is a string; otherwise the
        /// result is null and bConfigured is false.
        /// </summary>
        protected string GetVisualElemStringMember(GenericVisualElem genericVisualElem, string stPath, out bool bConfigured)
        {
            string stValue = null;
            bConfigured = false;
            IVisualElemMember member = genericVisualElem.GetVisualElemMember(stPath);
            if ((member != null) && (member.Value != null) && (member.Value is string))
            {
                bConfigured = true;
                stValue = (string)member.Value;
            }
            return stValue;
        }
        #endregion
        #region IInputActionBlockCreator Members

        /// <summary>
        /// Returns the live list for a supported event, creating and registering an empty one on
        /// first use, so items the caller adds to it are used by later CreateVisualElement calls.
        /// Unsupported names throw ArgumentException.
        /// </summary>
        public List<IInputActionCreator> GetInputActions(string stEventName)
        {
            if (!s_SupportedInputActions.ContainsKey(stEventName))
            {
                throw new System.ArgumentException(Strings.InvalidInputEventName_Error);
            }

            List<IInputActionCreator> inputActions = null;
            if (!_inputActions.TryGetValue(stEventName, out inputActions))
            {
                inputActions = new List<IInputActionCreator>();
                _inputActions.Add(stEventName, inputActions);
            }

            return inputActions;
        }
        #endregion
        #region IComplexInputCreator Members
        /// <summary>
        /// The first creator registered for an ImplementationName is kept; later ones with the same
        /// name are ignored.
        /// </summary>
        public void AddComplexInput(IComplexInputCreator complexInputCreator)
        {
            if (!_complexInputs.ContainsKey(complexInputCreator.ImplementationName))
            {
                _complexInputs.Add(complexInputCreator.ImplementationName, complexInputCreator);
            }
        }

        /// <summary>
        /// Removing a name that is not registered does nothing.
        /// </summary>
        public void RemoveComplexInput(string stImplementationName)
        {
            if (_complexInputs.ContainsKey(stImplementationName))
            {
                _complexInputs.Remove(stImplementationName);
            }
        }

        /// <summary>
        /// Creates a new one-item list for the event. If the event already has a list, from an
        /// earlier call or from GetInputActions, Dictionary.Add throws ArgumentException, so
        /// further actions for that event go through GetInputActions.
        /// </summary>
        public void AddInputAction(IInputActionCreator inputAction, string stEventName)
        {
            if (s_SupportedInputActions.ContainsKey(stEventName))
            {
                List<IInputActionCreator> inputActions = new List<IInputActionCreator>();
                inputActions.Add(inputAction);
                _inputActions.Add(stEventName, inputActions);
            }
            else
            {
                throw new System.ArgumentException(Strings.InvalidInputEventName_Error);
            }
        }
        #endregion
        #region IVisualElemCreator3 Members
        public IVisualElemEditiorContext EditorContext
        {
            set
            {
                _editorContext = value;
            }
        }
        #endregion
        #region ICreatorFillingFromElement Members
        /// <summary>
        /// Forwards the element to each underlying creator that implements
        /// ICreatorFillingFromElement; the rest are skipped.
        /// </summary>
        public void Fill(GenericVisualElem elem)
        {
            foreach (object o in GetUnderlyingCreators())
            {
                ICreatorFillingFromElement itf = o as ICreatorFillingFromElement;
                if (itf != null)
                {
                    itf.Fill(elem);
                }
            }
        }
        #endregion

        IVisualElemEditiorContext _editorContext;
        GenericVisualElem _genericVisualElemToDuplicate;
        /// <summary>
        /// Optional template; when set, CreateVisualElement copies it instead of initialising a new
        /// element of TypeName.
        /// </summary>
        internal GenericVisualElem GenericVisualElemToDuplicate
        {
            set
            {
                _genericVisualElemToDuplicate = value;
            }
        }

        #region Underlying members

        protected abstract System.Collections.Generic.IEnumerable<object> GetUnderlyingCreators();
        protected abstract string TypeName { get; }
        protected abstract void SetVisualElementMembers(GenericVisualElem genericVisualElem);

        #endregion

        #region Private members

        static readonly Guid GUID_ARCHIVE_WRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
        static readonly Guid GUID_ARCHIVE_READER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");

        /// <summary>
        /// Only the keys are used, as the set of event names that GetInputActions and
        /// AddInputAction accept; matching is case-sensitive.
        /// </summary>
        static Dictionary<string, object> s_SupportedInputActions = new Dictionary<string, object>()
        {
            {"OnDialogClosed", null},
            {"OnMouseClick", null},
            {"OnMouseDown", null},
            {"OnMouseEnter", null},
            {"OnMouseLeave", null},
            {"OnMouseMove", null},
            {"OnMouseUp", null},
        };

        /// <summary>
        /// Keyed by event name; each list is the same object handed out by GetInputActions.
        /// </summary>
        Dictionary<string, List<IInputActionCreator>> _inputActions = new Dictionary<string,List<IInputActionCreator>>();
        /// <summary>
        /// Keyed by ImplementationName and matched against the element's AllComplexInputs during
        /// creation.
        /// </summary>
        Dictionary<string, IComplexInputCreator> _complexInputs = new Dictionary<string, IComplexInputCreator>();
        #endregion
    }
}
