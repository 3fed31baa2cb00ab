using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated.Input {
	
	/// <summary>
	/// Dictionaries of input variables of a visualisation.
	/// </summary>
	internal sealed class InputVariables : IInputVariables2, IInputVariables {
		
		#region  Member
		
		/// <summary>
		/// map of IOnlineVarRefCreateArguments's on IOnlineVarRef's
		/// </summary>
		private Dictionary<IOnlineVarRefCreateArguments, IOnlineVarRef> _mapOnlineVarRefs;
		
		/// <summary>
		/// map of IOnlineVarRefCreateArguments's on IOnlineExpression's
		/// </summary>
		private Dictionary<IOnlineVarRefCreateArguments, IOnlineExpression> _mapOnlineExpressions;

		/// <summary>
		/// Map of variables to their represented elements. (Multiple elements can use the same variable) 
		/// </summary>
		private Dictionary<IOnlineVarRefCreateArguments, List<IVisualElementIEC>> _mapVisualElementsIEC;

        /// <summary>
        /// Map of elements to error messages.
        /// </summary>
        private Dictionary<IVisualElementIEC, List<String>> _mapVisualElementsIECToErrorMsgs;

		#endregion

		#region  Construction

		/// <summary>
		/// Constructor
		/// </summary>
		internal InputVariables() {
			_mapOnlineVarRefs = new Dictionary<IOnlineVarRefCreateArguments, IOnlineVarRef>();
			_mapOnlineExpressions = new Dictionary<IOnlineVarRefCreateArguments, IOnlineExpression>();
			_mapVisualElementsIEC = new Dictionary<IOnlineVarRefCreateArguments, List<IVisualElementIEC>>();
            _mapVisualElementsIECToErrorMsgs = new Dictionary<IVisualElementIEC, List<string>>();
		}

		#endregion

		#region  Modification Methods

		/// <summary>
		/// Add a new instance path
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="onlineVar">the corresponding online var ref</param>
		/// <param name="visualElementIEC">the corresponding visual element</param>
		internal void Add(IOnlineVarRefCreateArguments variable, IOnlineVarRef onlineVar, IVisualElementIEC visualElementIEC) {
			// The first registration for a key wins. A later call with the same key keeps the
			// stored var ref, but its element is still appended below.
			if (false == _mapOnlineVarRefs.ContainsKey(variable)) {
				_mapOnlineVarRefs.Add(variable, onlineVar);
			}
			List<IVisualElementIEC> liste;

			// Var refs and expressions share this element map, so one key can collect elements
			// from both Add overloads.
			if (false == _mapVisualElementsIEC.TryGetValue(variable, out liste)) {
				liste = new List<IVisualElementIEC>();
				_mapVisualElementsIEC.Add(variable, liste);
			}
			// Duplicates are not checked. An element added twice for the same variable is listed
			// twice and reported twice when that variable is bad.
			liste.Add(visualElementIEC);
		}

		/// <summary>
		/// Adds a new <see cref="IOnlineExpression"/>.
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="onlineExpression">the corresponding online expression</param>
		/// <param name="visualElementIEC">the corresponding visual element</param>
		internal void Add(IOnlineVarRefCreateArguments variable, IOnlineExpression onlineExpression, IVisualElementIEC visualElementIEC) {
			// As with var refs, the first expression stored for a key is kept and later ones are
			// ignored.
			if (false == _mapOnlineExpressions.ContainsKey(variable)) {
				_mapOnlineExpressions.Add(variable, onlineExpression);
			}
			List<IVisualElementIEC> elementsUsingTheVariable;
			if (false == _mapVisualElementsIEC.TryGetValue(variable, out elementsUsingTheVariable)) {
				elementsUsingTheVariable = new List<IVisualElementIEC>();
				_mapVisualElementsIEC.Add(variable, elementsUsingTheVariable);
			}
			elementsUsingTheVariable.Add(visualElementIEC);
        }
        /// <summary>
        /// Adds an error for a visual element.
        /// 
        /// The first error is used for displaying.
        /// </summary>
        /// <param name="visualElementIEC">the corresponding visual element</param>
        /// <param name="stErrorMsg">the error message</param>
        internal void AddError(IVisualElementIEC visualElementIEC, String stErrorMsg) {
            if (visualElementIEC == null) { throw new ArgumentNullException("visualElementIEC"); }
            // A null message is dropped without recording anything, so the element is not reported
            // as bad for it.
            if (stErrorMsg == null) { return; }
            List<String> errorMsgsForElement;
            // A list is created only when a message is about to be added, so a stored list is
            // never empty.
            if (false == _mapVisualElementsIECToErrorMsgs.TryGetValue(visualElementIEC, out errorMsgsForElement)) {
                errorMsgsForElement = new List<string>();
                _mapVisualElementsIECToErrorMsgs.Add(visualElementIEC, errorMsgsForElement);
            }
            // Insertion order is kept, which makes the message at index 0 the one that is
            // displayed.
            errorMsgsForElement.Add(stErrorMsg);
        }

		#endregion

		#region  Access Methods

        /// <summary>
        /// Retrieves flag roughly determining whether the variable exists.
        /// </summary>
        /// <param name="stVariable">the variable</param>
        /// <returns>True, if the variable is registered</returns>
        public Boolean ContainsVariable(String stVariable) {
            throw new InvalidOperationException("Method ContainsVariable(string) is no longer supported");
        }

        /// <summary>
        /// Retrieves the online variable reference to the variable.
        /// </summary>
        /// <param name="stVariable">the variable</param>
        /// <returns>The online variable reference to the variable</returns>
        public IOnlineVarRef GetOnlineVarRef(String stVariable) {
            throw new InvalidOperationException("Method GetOnlineVarRef(string) is no longer supported");
        }

        /// <summary>
        /// Retrieves the online expression for the variable.
        /// </summary>
        /// <param name="stVariable">the variable</param>
        /// <returns>The online expression for the variable</returns>
        public IOnlineExpression GetOnlineExpression(String stVariable) {
            throw new InvalidOperationException("Method GetOnlineVarRef(string) is no longer supported");
        }

        /// <summary>
        /// Retrieves all visual elements that have a relation to the variable.
        /// </summary>
        /// <param name="variable">the variable</param>
        /// <returns>All visual elements that have a relation to the variable</returns>
        internal IVisualElementIEC[] GetIVisualElementsIEC(IOnlineVarRefCreateArguments variable) {
            // An unknown variable yields null, not an empty array. The array is a copy, so callers
            // cannot change the stored list.
            IVisualElementIEC[] vElIEC = null;
            if (_mapVisualElementsIEC.ContainsKey(variable)) {
                List<IVisualElementIEC> liste = _mapVisualElementsIEC[variable];
                vElIEC = liste.ToArray();
            }
            return vElIEC;
        }

		/// <summary>
		/// Returns all registered online var refs
		/// </summary>
		public System.Collections.Generic.ICollection<IOnlineVarRef> OnlineVarRefs {
			// This is a live view of the dictionary values. Adding while a caller enumerates it
			// makes the enumeration throw.
			get { return _mapOnlineVarRefs.Values; }
		}

		/// <summary>
		/// Returns all registered online expressions.
		/// </summary>
		public System.Collections.Generic.ICollection<IOnlineExpression> OnlineExpressions {
			get { return _mapOnlineExpressions.Values; }
		}

        /// <summary>
        /// Determines which VisualElements have a bad IOnlineVarRef or <see cref="IOnlineExpression"/> (no variable)
        /// connected.
        /// </summary>
        /// <param name="errorHandling">an instance of <see cref="IElementErrorHandling"/></param>
        /// <returns>the visual elements having a bad IOnlineVarRef or <see cref="IOnlineExpression"/> connected</returns>
        internal ICollection<KeyValuePair<IVisualElementIEC, long>> DetermineBadOnlineVarRefs(IElementErrorHandling errorHandling) {
            if (errorHandling == null) { throw new ArgumentNullException("errorHandling"); }
            // An element can appear several times in the result: once per bad variable it uses,
            // plus once for its error messages.
            List<KeyValuePair<IVisualElementIEC, long>> badElements = new List<KeyValuePair<IVisualElementIEC, long>>();

            foreach (KeyValuePair<IOnlineVarRefCreateArguments, IOnlineVarRef> pair in _mapOnlineVarRefs) {
                IOnlineVarRef variable = pair.Value;
                VarRefState state = variable.State;

                if (false == (state == VarRefState.OK)) {
                    // The code is derived from the variable's state, so every element using this
                    // variable gets the same code.
                    long elementErrorCode = Visualisation.ElementErrorCodes.GetMonitoringErrorCode(state);

                    // bad variable found -> all VisualElements that use this variable are bad
                    foreach (IVisualElementIEC visualElementIEC in _mapVisualElementsIEC[pair.Key]) {
                        badElements.Add(new KeyValuePair<IVisualElementIEC, long>(visualElementIEC, elementErrorCode));
                    }
                }
            }

            foreach (KeyValuePair<IOnlineVarRefCreateArguments, IOnlineExpression> pair in _mapOnlineExpressions) {
                IOnlineExpression onlineExpression = pair.Value;
                VarRefState state = onlineExpression.State;

                if (false == (state == VarRefState.OK)) {
                    long elementErrorCode = Visualisation.ElementErrorCodes.GetMonitoringErrorCode(state);

                    // bad variable found -> all VisualElements that use this variable are bad
                    foreach (IVisualElementIEC visualElementIEC in _mapVisualElementsIEC[pair.Key]) {
                        badElements.Add(new KeyValuePair<IVisualElementIEC, long>(visualElementIEC, elementErrorCode));
                    }
                }
            }

            foreach (KeyValuePair<IVisualElementIEC, List<String>> pair in _mapVisualElementsIECToErrorMsgs) {
                // AddError never stores an empty list, so index 0 always exists.
                Debug.Assert(pair.Value.Count > 0);
                List<String> errorMsgsForElement = pair.Value;
                String stErrorMsg = errorMsgsForElement[0];    // first message is used
                // The message is registered again on every call to this method, once per element
                // that has errors.
                long elementErrorCode = errorHandling.RegisterErrorMessage(stErrorMsg);
                badElements.Add(new KeyValuePair<IVisualElementIEC, long>(pair.Key, elementErrorCode));
            }

            return badElements;
        }
		
		/// <summary>
		/// Determine the online variable refs used in this visualization.
		/// </summary>
		/// <param name="visualisation">the visualisation (needed to determine underlying objects)</param>
		/// <param name="visualizationData">the visualization data (needed to determine underlying objects)</param>
		/// <returns>a list of online var refs that belong to this visualisation</returns>
		private List<IOnlineVarRef> DetermineOnlineVarRefs(IVisualisationIEC visualisation, IVisualizationData visualizationData) {
			// The cast requires the concrete VisualizationData type; any other implementation
			// throws InvalidCastException.
			Visualisation.VisualizationData visuData = (Visualisation.VisualizationData) visualizationData;

			List<IOnlineVarRef> onlineVarRefs = new List<IOnlineVarRef>();

			foreach (KeyValuePair<IOnlineVarRefCreateArguments, IOnlineVarRef> pair in _mapOnlineVarRefs) {
				// A var ref belongs to this visualisation if any one of its elements does. The
				// search stops at the first match, so each var ref is added at most once.
				if (_mapVisualElementsIEC.ContainsKey(pair.Key)) {
					List<IVisualElementIEC> liste = _mapVisualElementsIEC[pair.Key];
					Boolean bFoundIt = false;
					if ((null != liste) && (0 < liste.Count)) {
						int idx = 0;
						while (!bFoundIt && (idx < liste.Count)) {
							if (visualisation.Equals(visuData.GetVisualization(liste[idx]))) {
								bFoundIt = true;
								onlineVarRefs.Add(pair.Value);
							} else {
								idx++;
							}
						}
					}
				}
			}

			return onlineVarRefs;
		}

		/// <summary>
		/// Determine all <see cref="IOnlineExpression"/>s using this visualization.
		/// </summary>
		/// <param name="visualisation">the visualisation (needed to determine underlying objects)</param>
		/// <param name="visualizationData">the visualization data (needed to determine underlying objects)</param>
		/// <returns>a list of <see cref="IOnlineExpression"/>s that belong to this visualization</returns>
		private List<IOnlineExpression> DetermineOnlineExpressions(IVisualisationIEC visualisation, IVisualizationData visualizationData) {
			Visualisation.VisualizationData visuData = (Visualisation.VisualizationData) visualizationData;

			List<IOnlineExpression> onlineVarRefs = new List<IOnlineExpression>();

			foreach (KeyValuePair<IOnlineVarRefCreateArguments, IOnlineExpression> pair in _mapOnlineExpressions) {
				// Same rule as for var refs: one matching element is enough, and each expression
				// is added at most once.
				if (_mapVisualElementsIEC.ContainsKey(pair.Key)) {
					List<IVisualElementIEC> liste = _mapVisualElementsIEC[pair.Key];
					Boolean bFoundIt = false;
					if ((null != liste) && (0 < liste.Count)) {
						int idx = 0;
						while (!bFoundIt && (idx < liste.Count)) {
							if (visualisation.Equals(visuData.GetVisualization(liste[idx]))) {
								bFoundIt = true;
								onlineVarRefs.Add(pair.Value);
							} else {
								idx++;
							}
						}
					}
				}
			}
			return onlineVarRefs;
		}
		
		/// <summary>
		/// Suspend the online variabel refs used by this visualization.
		/// </summary>
		/// <param name="visualisation">the visualisation (needed to determine underlying objects)</param>
		/// <param name="visualizationData">the visualization data (needed to determine underlying objects)</param>
		internal void Suspend(IVisualisationIEC visualisation, IVisualizationData visualizationData) {
			// A variable shared by elements on several visualisations is suspended when any of
			// them is suspended.
			List<IOnlineVarRef> onlineVarRefs = DetermineOnlineVarRefs(visualisation, visualizationData);
			List<IOnlineExpression> onlineExpressions = DetermineOnlineExpressions(visualisation, visualizationData);

			foreach (IOnlineVarRef onlineVarRef in onlineVarRefs) {
				onlineVarRef.SuspendMonitoring();
			}
			foreach (IOnlineExpression onlineExpression in onlineExpressions) {
				onlineExpression.SuspendMonitoring();
			}
		}
		
		/// <summary>
		/// Resume the online variabel refs used by this visualization.
		/// </summary>
		/// <param name="visualisation">the visualisation (needed to determine underlying objects)</param>
		/// <param name="visualizationData">the visualization data (needed to determine underlying objects)</param>
		internal void Resume(IVisualisationIEC visualisation, IVisualizationData visualizationData) {
			// Resuming also resumes variables that elements of other, still suspended,
			// visualisations use.
			List<IOnlineVarRef> onlineVarRefs = DetermineOnlineVarRefs(visualisation, visualizationData);
			List<IOnlineExpression> onlineExpressions = DetermineOnlineExpressions(visualisation, visualizationData);

			foreach (IOnlineVarRef onlineVarRef in onlineVarRefs) {
				onlineVarRef.ResumeMonitoring();
			}
			foreach (IOnlineExpression onlineExpression in onlineExpressions) {
				onlineExpression.ResumeMonitoring();
			}
		}

		/// <summary>
		/// Retrieves flag determining whether the variable exists.
		/// </summary>
		/// <param name="variable">the variable</param>
		/// <returns>True, if the variable exists, false otherwise</returns>
		public Boolean ContainsVariable(IOnlineVarRefCreateArguments variable) {
			// A key can be present in both maps, because both Add overloads accept the same key
			// type.
			return (_mapOnlineVarRefs.ContainsKey(variable) || _mapOnlineExpressions.ContainsKey(variable));
		}

		/// <summary>
		/// Retrieves the online variable reference to the variable.
		/// </summary>
		/// <param name="variable">the variable</param>
		/// <returns>The online variable reference to the variable or null</returns>
		public IOnlineVarRef GetOnlineVarRef(IOnlineVarRefCreateArguments variable) {
			IOnlineVarRef iOnlineVarRef = null;
			// Returns null for unknown keys rather than throwing.
			if (_mapOnlineVarRefs.ContainsKey(variable)) {
				iOnlineVarRef = _mapOnlineVarRefs[variable];
			}
			return iOnlineVarRef;
		}

		/// <summary>
		/// Retrieves the online expression variable of the variable.
		/// </summary>
		/// <param name="variable">the variable</param>
		/// <returns>The <see cref="IOnlineExpression"/> to the variable or null.</returns>
		public IOnlineExpression GetOnlineExpression(IOnlineVarRefCreateArguments variable) {
			IOnlineExpression onlineExpression = null;
			if (_mapOnlineExpressions.ContainsKey(variable)) {
				onlineExpression = _mapOnlineExpressions[variable];
			}
			return onlineExpression;
		}

		#endregion

	}
	
}
