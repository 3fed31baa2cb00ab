/*
 * Acts as an IVisualisationIEC and visual element with no content. Its size is a (0,0) point, and
 * it reports no elements, translator, client data, text or tooltip. Its name and namespace are
 * empty, it never contains a point and it never handles input. Most other calls succeed with a
 * fixed true or zero and change nothing. Update is the exception: every call throws the
 * ReferencedVisualizationNotFoundException created with the object, so callers see a failure there
 * rather than a result. The only state is the size point and that exception, both set at
 * construction.
 */
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	sealed class DummyVisualization : IVisualisationIEC
	{
		/// <summary/>
		private IVisuStructPoint _visualizationSize;

		/// <summary/>
		private ReferencedVisualizationNotFoundException _updateException = new ReferencedVisualizationNotFoundException();

		/// <summary/>
		internal DummyVisualization(IVisualisationFactoryCreateArguments createArguments)
		{
			// The point is built once through the create arguments' factory, which must be an
			// IVisuGeneratedAssemblyObjectFactory or the cast throws. GetSize hands back this same
			// instance on every call.
			this._visualizationSize = ((IVisuGeneratedAssemblyObjectFactory)createArguments.AssemblyObjectFactory).CreateIVisuStructPoint(0, 0, createArguments.GlobalContext);
		}
		#region IVisualisationIEC Members

		#region unused

		/// <summary/>
		public bool SetVisuFlagsInternal(long dwFlags, long dwParam, IGlobalContext globalContext) { return true; }

		#endregion unused

		/// <summary/>
		public IVisuStructPoint GetSize(IGlobalContext globalContext) { return this._visualizationSize; }
		/// <summary/>
		public IVisualElementIEC[] GetElementArray(ShortWrapper nElementCount, IGlobalContext globalContext) { return null; }
		/// <summary/>
		public short[] GetElementIdArray(ShortWrapper nElementCount, IGlobalContext globalContext) { return null; }
		/// <summary/>
		public IVisuTextTranslator GetTranslator(IGlobalContext globalContext) { return null; }
		/// <summary/>
		public string GetName(bool bFullName, IGlobalContext globalContext) { return string.Empty; }
		/// <summary/>
		public string GetNamespace(IGlobalContext globalContext) { return string.Empty; }
		/// <summary/>
		public IVisuStructClientData GetClientData(IGlobalContext globalContext) { return null; }
		/// <summary/>
		public bool SetClientData(IVisuStructClientData pClientData, IGlobalContext globalContext) { return true; }

		#endregion

		#region IVisualElementIEC Members

		/// <summary/>
		public bool ContainsPoint(IVisuStructPoint pt, IGlobalContext globalContext) { return false; }
		/// <summary/>
		public bool Paint(long dwFlags, IGlobalContext globalContext) { return true; }
		/// <summary/>
		public bool GetTextProperties(IVisuStructFont font, LongWrapper dwOptAlignment, LongWrapper dwFlags, IGlobalContext globalContext) { return true; }
		/// <summary/>
		public IVisuStructSimpleRectangle GetSurroundingRect(IGlobalContext globalContext) { return null; }
		/// <summary/>
		public short ElementInfo(IVisu_StructElementInfo pData, IGlobalContext globalContext) { return 0; }
		/// <summary/>
		public bool Destruct(IGlobalContext globalContext) { return true; }
		/// <summary/>
		public bool Update(IGlobalContext globalContext)
		{
			// The same exception object is thrown on every call, so Update never returns a value.
			throw this._updateException;
		}
		/// <summary/>
		public bool Initialize(IVisualisationIEC parentVisu, IGlobalContext globalContext) { return true; }
		/// <summary/>
		public char[] GetText(IGlobalContext globalContext) { return null; }
		/// <summary/>
		public bool SetStaticState(IGlobalContext globalContext) { return true; }
		/// <summary/>
		public bool GetUpdateRects(short elemIndex, IGlobalContext globalContext) { return true; }
		/// <summary/>
		public char[] GetTooltip(IGlobalContext globalContext) { return null; }
		/// <summary/>
		public bool HandleInput(IVisuStructEvent pEvent, IGlobalContext globalContext) { return false; }

		#endregion
	}
}
