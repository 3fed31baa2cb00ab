/*
 * Describes each expression or statement taken from a visualization for checking. Each info object
 * holds the expression text, a source position packed as a long, and a context object that tells
 * where the expression came from. Constructors accept an assignment, a frame parameter assignment,
 * an input code snippet, a hotkey id or a variable with conversion. They compute the position
 * once, either through VisualSourcePosition or from the assignment, and build the matching
 * context. Result objects record whether an expression typed correctly, with an optional message.
 * Placeholder results also keep the replaced expression and its positions. None of these objects
 * changes after construction.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.VisualizationChecking
{
	#region Position Infos
	/// <summary>
	/// Stores only the expression text; subclasses supply position, statement flag and context.
	/// PositionLength stays 0 because no subclass here overrides it.
	/// </summary>
	internal abstract class ExprementInfoBase : IExprementInfo
	{
		private string _stExpr;
		public ExprementInfoBase(string stExpr)
		{
			System.Diagnostics.Debug.Assert(stExpr != null, "stExpr != null");
			_stExpr = stExpr;
		}

		public abstract long Position
		{
			get;
		}

		public virtual short PositionLength
		{
			get { return 0; }
		}

		public string Exprement
		{
			get { return _stExpr; }
		}

		public abstract bool IsStatement { get; }

		public abstract IVisualizationExprementContext ExprementContext { get; }
	}

	/// <summary>
	/// For infos whose context names an element plus a type node id. They are always expressions,
	/// never statements.
	/// </summary>
	internal abstract class TypeNodeExpressionInfoBase : ExprementInfoBase
	{
		private TypeNodeExpressionContext _ctx;

        public TypeNodeExpressionInfoBase(string stExpr, IVisualizationElementReference elem, long lTypeNodeCRC) : base (stExpr)
		{
			_ctx = new TypeNodeExpressionContext(elem, lTypeNodeCRC);
		}

		public override IVisualizationExprementContext ExprementContext
		{
			get { return _ctx; }
		}

		public override bool IsStatement
		{
			get { return false; }
		}
	}

	internal class FrameExpressionInfo : TypeNodeExpressionInfoBase
	{
		private long _lSourcePos;

        /// <summary>
        /// The position is packed from the element index and TypeNodeId, while the context receives
        /// TypeNodeCRCId instead. The element index is narrowed to short before it is stored.
        /// </summary>
        public FrameExpressionInfo(FrameParameterAssignmentInfo assign, IVisualizationElementReference elem, int iElemIndex ) : base (assign.Value, elem, assign.TypeNodeCRCId)
		{
            VisualSourcePosition pos = new VisualSourcePosition();
            pos.SetElementNumber((short)iElemIndex);
            pos.SetTypeNodeId(assign.TypeNodeId);
			_lSourcePos = pos.Position;
		}

		public override long Position
		{
			get { return _lSourcePos; }
		}
	}

	internal class NormalElemExpressionInfo : TypeNodeExpressionInfoBase
	{
		private long _lSourcePos;

        /// <summary>
        /// The text comes from the assignment value's ToString and the position is the assignment's
        /// own. The assignment Id becomes the context's type node id.
        /// </summary>
        public NormalElemExpressionInfo(IAssignment2 assign, IVisualizationElementReference elem)
            : base(assign.Value.ToString(), elem, assign.Id)
		{
			_lSourcePos = assign.SourcePosition;
		}

		public override long Position
		{
            get { return _lSourcePos; }
		}
	}

	internal class ComplexInputExpressionInfo : ExprementInfoBase
	{
		private long _lSourcePos;
		private ComplexInputExpressionContext _ctx;

        /// <summary>
        /// Kept apart from TypeNodeExpressionInfoBase because its context also carries the complex
        /// input name. It uses the assignment Id as its type node id.
        /// </summary>
        public ComplexInputExpressionInfo(IAssignment2 assign, IVisualizationElementReference elem, string stComplexInputName) : base (assign.Value.ToString())
		{
			_lSourcePos = assign.SourcePosition;
			_ctx = new ComplexInputExpressionContext(elem, stComplexInputName, assign.Id);
		}

		public override long Position
		{
			get { return _lSourcePos; }
		}

		public override IVisualizationExprementContext ExprementContext
		{
			get { return _ctx; }
		}

		public override bool IsStatement
		{
			get { return false; }
		}


		#region Nested Class
		private class ComplexInputExpressionContext : ElementExpressionContext, IVisualizationComplexInputExpressionTypeNodeContext
		{
			private string _stName;
			private long _lTypeNodeId;

            public ComplexInputExpressionContext(IVisualizationElementReference elem, string stName, 
                long lTypeNodeId)
                : base(elem)
			{
				System.Diagnostics.Debug.Assert(stName != null, "stName != null");
				_stName = stName;
				_lTypeNodeId = lTypeNodeId;
			}
			public string ComplexInputName
			{
				get { return _stName; }
			}

			public long TypeNodeId
			{
				get { return _lTypeNodeId; }
			}
		}
		#endregion
	}

	/// <summary>
	/// Base context holding just the element reference. Debug builds assert that both the reference
	/// and its Element are non-null.
	/// </summary>
	internal class ElementExpressionContext : IVisualizationElementExprementContext
	{
		private IVisualizationElementReference _elem;

        public ElementExpressionContext(IVisualizationElementReference elem)
		{
			System.Diagnostics.Debug.Assert(elem != null, "elem != null");
			System.Diagnostics.Debug.Assert(elem.Element != null, "elem.Element != null");
			_elem = elem;
		}

		public IVisualizationElementReference ElementReference
		{
			get { return _elem; }
		}
	}

	internal class InputActionExprementInfo : ExprementInfoBase
	{
		private InputActionExpressionContext _ctx;
		private long _lSourcePos;
		private bool _bIsStatement;

		/// <summary>
		/// The position packs the configured-input flag, element number, event number, action
		/// number and snippet tag. The same event, action and tag go into the context. The
		/// statement flag is copied from the snippet.
		/// </summary>
		public InputActionExprementInfo(IInputCodeSnippet snippet, IVisualizationElementReference elem, int iElementIndexOrID, int iInputEventNr, int iActionNr) : base (snippet.Code)
		{
			_ctx = new InputActionExpressionContext(elem, iInputEventNr, iActionNr, snippet.Tag);
			_bIsStatement = snippet.IsStatement;
			VisualSourcePosition pos = new VisualSourcePosition();
			pos.ConfiguredInput = true;
			pos.SetElementNumber((short)iElementIndexOrID);
			pos.ConfiguredInputEventNr = iInputEventNr;
			pos.ConfiguredInputActionNr = iActionNr;
			pos.ConfiguredInputActionData = snippet.Tag;
			_lSourcePos = pos.Position;
		}

		public override long Position
		{
			get { return _lSourcePos; }
		}

		public override IVisualizationExprementContext ExprementContext
		{
			get { return _ctx; }
		}

		public override bool IsStatement
		{
			get { return _bIsStatement; }
		}

		#region Nested Class
		private class InputActionExpressionContext : ElementExpressionContext, IVisualizationInputActionExprementContext
		{
			private int _iEventNr;
			private int _iActionNr;
			private byte _btSnippet;

			public InputActionExpressionContext(IVisualizationElementReference elem, int iEventNr, int iInputActionNr, byte btSnippetTag) : base (elem)
			{
				_iEventNr = iEventNr;
				_iActionNr = iInputActionNr;
				_btSnippet = btSnippetTag;
			}

			public int InputEventNr
			{
				get { return _iEventNr; }
			}

			public int InputActionNr
			{
				get { return _iActionNr; }
			}

			public byte SnippetTag
			{
				get { return _btSnippet; }
			}
		}
		#endregion
	}

	internal class HotkeyInputActionExprementInfo : ExprementInfoBase
	{
		private IVisualizationExprementContext _ctx;
		private long _lSourcePos;
		private bool _bIsStatement;

		/// <summary>
		/// Hotkey snippets have no element. The position starts from the hotkey id and adds the
		/// snippet tag and the hotkey flag, while the context holds only the id and the tag.
		/// </summary>
		public HotkeyInputActionExprementInfo(IInputCodeSnippet snippet, long lHotkeyId) : base (snippet.Code)
		{
			_bIsStatement = snippet.IsStatement;
            VisualSourcePosition pos = new VisualSourcePosition(lHotkeyId);
			pos.ConfiguredInputActionData = snippet.Tag;
            pos.HotkeyPosition = true;
			_lSourcePos = pos.Position;
			_ctx = new HotkeyInputActionExpressionContext(lHotkeyId, snippet.Tag);
		}

		public override long Position
		{
			get { return _lSourcePos; }
		}

		public override bool IsStatement
		{
			get { return _bIsStatement; }
		}

		public override IVisualizationExprementContext ExprementContext
		{
			get { return _ctx; }
		}

		#region Nested Class
		private class HotkeyInputActionExpressionContext : IVisualizationHotkeyInputActionExprementContext
		{
			private long _lId;
			private byte _btTag;

			public HotkeyInputActionExpressionContext(long lId, byte btTag)
			{
				_lId = lId;
				_btTag = btTag;
			}

			public long HotkeyId
			{
				get { return _lId; }
			}

			public byte SnippetTag
			{
				get { return _btTag; }
			}
		}
		#endregion

	}

	internal class VariableWithConversionExprementInfo : ExprementInfoBase
	{
		private IVisualizationExprementContext _ctx;
		private IVisualizationElementReference _elem;
		private long _lSourcePos;


        /// <summary>
        /// The expression text is the variable name and the position is taken from the assignment.
        /// The node id is passed separately rather than read from the assignment.
        /// </summary>
        public VariableWithConversionExprementInfo(IVariableWithConversion var, long NodeId,
            IVisualizationElementReference elem, IAssignment2 assign) : base (var.Variable)
		{
            _lSourcePos = assign.SourcePosition;
			_elem = elem;
			_ctx = new VariableWithConversionExpressionContext(NodeId, elem, var);
		}

		public override IVisualizationExprementContext ExprementContext
		{
			get { return _ctx; }
		}

		public override long Position
		{
            get { return _lSourcePos; }
		}

        public override bool IsStatement
        {
            get { return false; }
        }

		#region Nested Class
        private class VariableWithConversionExpressionContext : IVisualizationVariabaleWithConversionExprementContext
		{
			private long _lId;
            private IVisualizationElementReference _elem;
			private IVariableWithConversion _var;

            public VariableWithConversionExpressionContext(long nodeid, IVisualizationElementReference elem, IVariableWithConversion var)
			{
				_lId = nodeid;
				_elem = elem;
				_var = var;
			}

			public long TypeNodeId
			{
				get { return _lId; }
			}

            public IVisualizationElementReference ElementReference
			{
				get { return _elem; }
			}

			public IVariableWithConversion VarWithConversion
			{
				get { return _var; }
			}
		}
		#endregion
	}
	#endregion

	#region Exprement Infos
	/// <summary>
	/// Default implementation for <see cref="IVisualizationExprementInfo"/>.
	/// </summary>
	internal class ExprementInfo : IVisualizationExprementInfo
	{
		private IExprement _expr;
		private IMessage _msg;
		private bool _bCompiledCorrectly;

		/// <summary>
		/// optMsg may be null. CorrectlyTypified reports the bCompiledCorrectly flag given here.
		/// </summary>
		public ExprementInfo(IExprement expr, bool bCompiledCorrectly, IMessage optMsg)
		{
			System.Diagnostics.Debug.Assert(expr != null, "expr != null");
			_expr = expr;
			_bCompiledCorrectly = bCompiledCorrectly;
			_msg = optMsg;
		}

		public IExprement Exprement
		{
			get { return _expr; }
		}

		public IMessage OptionalMessage
		{
			get { return _msg; }
		}

		public bool CorrectlyTypified
		{
			get { return _bCompiledCorrectly; }
		}
	}

	/// <summary>
	/// Default implementation for <see cref="IVisualizationPlaceholderExprementInfo"/>.
	/// </summary>
	internal class PlaceholderExpressionInfo : ExprementInfo, IVisualizationPlaceholderExprementInfo
	{
		private System.Collections.Generic.ICollection<long> _replacedPositions;
		private IExprement _exprReplaced;

		/// <summary>
		/// Adds the replaced expression and the source positions it replaced. Both are asserted
		/// non-null, and the collection is stored by reference.
		/// </summary>
		public PlaceholderExpressionInfo(IExprement expr, bool bCompiledCorrectly, IExprement exprReplaced, IMessage optMsg, System.Collections.Generic.ICollection<long> replacedPositions) : base (expr, bCompiledCorrectly, optMsg)
		{
			System.Diagnostics.Debug.Assert(replacedPositions != null, "replacedPositions != null");
			System.Diagnostics.Debug.Assert(exprReplaced != null, "exprReplaced != null");
			_replacedPositions = replacedPositions;
			_exprReplaced = exprReplaced;
		}

		public System.Collections.Generic.ICollection<long> ReplacePositions
		{
			get { return _replacedPositions; }
		}

		public IExprement ReplacedExprement
		{
			get { return _exprReplaced; }
		}
	}
	#endregion

	#region Element Context
	internal class TypeNodeExpressionContext : ElementExpressionContext, IVisualizationExpressionTypeNodeContext
	{
		private long _lNodeCrc;

        /// <summary>
        /// The value passed in as a CRC is exposed as TypeNodeId. TypeNodeExpressionInfoBase
        /// supplies it, and frame infos pass the CRC id of the assignment.
        /// </summary>
        public TypeNodeExpressionContext(IVisualizationElementReference elem, long lCrc)
            : base(elem)
		{
			_lNodeCrc = lCrc;

		}
		public long TypeNodeId
		{
			get { return _lNodeCrc; }
		}
	}
	#endregion

	#region Element Reference
    /// <summary>
    /// Wraps a visual element so it can be used wherever an IVisualizationElementReference is
    /// expected. Debug builds assert the element is non-null.
    /// </summary>
    internal class ElementReference : IVisualizationElementReference
	{
		private IVisualElem _elem;

        public ElementReference(IVisualElem elem)
		{
			System.Diagnostics.Debug.Assert(elem != null, "elem != null");
			_elem = elem;
		}
		public IVisualElem Element
		{
			get { return _elem; }
		}
	}
	#endregion
}
