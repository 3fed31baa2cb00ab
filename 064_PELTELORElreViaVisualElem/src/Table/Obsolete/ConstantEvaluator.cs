/*
 * Evaluates an integer constant from a language model expression by visiting it. Literals are
 * converted to int, variable names resolve to declared constants whose initial expressions are
 * evaluated in turn, and ADD, SUB and MULT combine operand values. GetValue is the entry point: it
 * resets the per-call state, dispatches the expression to the matching visit method and throws
 * ConstantEvaluatorException when no visit recorded a value. Component access sets _ownerSignature
 * so the right-hand name is looked up among the constants of the left side's type. Visits for
 * statements and most other expression kinds are empty, which leaves no value and makes GetValue
 * fail.
 */
namespace PELTELOR.ElreVia.VisualElem.Table.Obsolete
{
	using System;
	using PELTELOR.ElreVia.Core.LanguageModel;

	//----------------------------------------------------------
	// Class:       ConstantEvaluator
	// Description: Determine a constant value from an ILE
	//              expression.
	//----------------------------------------------------------
	internal sealed class ConstantEvaluator :  IExprVisitor
	{
		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IWhileStatement)
		//----------------------------------------------------------
		public void visit(IWhileStatement whilst) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IRepeatStatement)
		//----------------------------------------------------------
		public void visit(IRepeatStatement repeat)
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IForStatement)
		//----------------------------------------------------------
		public void visit(IForStatement forloop) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IExitStatement)
		//----------------------------------------------------------
		public void visit(IExitStatement exit) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IContinueStatement)
		//----------------------------------------------------------
		public void visit(IContinueStatement cont) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ISequenceStatement)
		//----------------------------------------------------------
		public void visit(ISequenceStatement seq)
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IAssignmentExpression)
		//----------------------------------------------------------
		public void visit(IAssignmentExpression assign)
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IIfStatement)
		//----------------------------------------------------------
		public void visit(IIfStatement ifst)
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IReturnStatement)
		//----------------------------------------------------------
		public void visit(IReturnStatement returnst) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IJumpStatement)
		//----------------------------------------------------------
		public void visit(IJumpStatement gotost) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ILabelStatement)
		//----------------------------------------------------------
		public void visit(ILabelStatement label) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICommentStatement)
		//----------------------------------------------------------
		public void visit(ICommentStatement comment) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IPragmaStatement)
		//----------------------------------------------------------
		public void visit(IPragmaStatement pragma) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IExpressionStatement)
		//----------------------------------------------------------
		public void visit(IExpressionStatement expstat) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICallExpression)
		//----------------------------------------------------------
		public void visit(ICallExpression call) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IOperatorExpression)
		//----------------------------------------------------------
		public void visit(IOperatorExpression op) 
		{
			// Operand 0 is read without a length check, so an operator expression is expected to
			// carry at least one operand.
			IExpression[] operands = op.Operands;

			// Operands are evaluated by a separate instance because GetValue resets _bFound,
			// _ownerSignature and the owner fields, which would disturb this instance's own call
			// in progress.
			ConstantEvaluator eval = new ConstantEvaluator();

			// The nested GetValue throws ConstantEvaluatorException when an operand is not
			// constant; the outer GetValue's catch turns that into its own failure for the whole
			// expression.
			int iLeft = eval.GetValue(operands[0], _guidLanguageModelContext, _stOwner);
			// With a single operand iRight stays 0, so ADD and SUB yield the left value and MULT
			// yields 0; for example SUB with one operand 4 gives 4 - 0 = 4.
			int iRight = 0;

			if (operands.Length > 1) {
				iRight = eval.GetValue(operands[1], _guidLanguageModelContext, _stOwner);
			}

			// Only the three arithmetic codes produce a value; e.g. ADD of operands 2 and 3 stores
			// 5, MULT of 2 and 3 stores 6. Any other code throws.
			switch (op.Code) {
				case Operator.ADD:
					_iConstValue = iLeft + iRight;
					break;
				case Operator.SUB:
					_iConstValue = iLeft - iRight;
					break;
				case Operator.MULT:
					_iConstValue = iLeft * iRight;
					break;
				default:
					throw new ConstantEvaluatorException(
						String.Format(Strings.ArrayBoundsInvalidOperator_Message, op.Code));
			}

			// Set only after a value was stored; GetValue reads this flag to decide between
			// returning _iConstValue and throwing.
			_bFound = true;							
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IConversionExpression)
		//----------------------------------------------------------
		public void visit(IConversionExpression conv) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IThisExpression)
		//----------------------------------------------------------
		public void visit(IThisExpression thisexp) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IBaseExpression)
		//----------------------------------------------------------
		public void visit(IBaseExpression baseexp) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ILiteralExpression)
		//----------------------------------------------------------
		public void visit(ILiteralExpression literal) 
		{
			// Literals are resolved against the global signature scope, not against the owner
			// passed to GetValue.
			IScope scope = Core.SystemInstances.LanguageModelMgr.GlobalSignatures(false);
			ILiteralValue val = literal.Literal(scope);
			bool bSuccess = false;
			// _bFound follows bSuccess, so the value GetInt returns is taken as the constant only
			// when the conversion succeeds.
			_iConstValue = val.GetInt(out bSuccess);
			_bFound = bSuccess;
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IAddressExpression)
		//----------------------------------------------------------
		public void visit(IAddressExpression address) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IVariableExpression)
		//----------------------------------------------------------
		public void visit(IVariableExpression variable) 
		{
			// This context is only used for the first lookup of the name under
			// _guidLanguageModelContext; the fallback path replaces it with the context that holds
			// the owner's signature.
			IPreCompileContext pcc = Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);

			// start search with global variables..
			IIdentifierInfo[] identInfos = pcc.GetIdentifierInfo(_guidLanguageModelContext, variable.Name);
			string stOwner = _stOwner.ToLowerInvariant();

			// An empty or signature-less result means the name is not known in the given context,
			// so the owner is searched next.
			if ( identInfos == null || identInfos.Length == 0 || identInfos[0].Signature == null ) {

				// dishonour.. owner is global object..
				if ( _ownerSignature == null ) {
					// No component access set an owner type, so the name is looked up as a member
					// of the POU named by _stOwner, using that POU's ObjectGuid as the lookup
					// context.
					pcc = null;
					ISignature sOwner = FindSignature(_stOwner, out pcc);
					if ( sOwner != null && pcc != null ) {
						identInfos = pcc.GetIdentifierInfo(sOwner.ObjectGuid, variable.Name);
					}
				}
				else {
					// Inside a component access the right-hand name is taken as a constant of the
					// left side's type signature found by visit(ICompoAccessExpression).
					_iConstValue = DetermineConstantValue(_ownerSignature, variable.Name);
					_bFound = true;
				}
			}
			
			// Reached when the first lookup succeeded or the owner fallback ran; the constant is
			// read from the signature of the first identifier match. An exception here is caught
			// by GetValue and reported as a missing constant.
			if ( !_bFound ) {
				_iConstValue = DetermineConstantValue(identInfos[0].Signature, variable.Name);
				_bFound = true;
			}
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IIndexAccessExpression)
		//----------------------------------------------------------
		public void visit(IIndexAccessExpression indexaccess) 
		{
			// Only the accessed variable is visited, so the index expression plays no part in the
			// result.
			indexaccess.Var.AcceptVisitor(this);
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICompoAccessExpression)
		//----------------------------------------------------------
		public void visit(ICompoAccessExpression compo) 
		{
			IPreCompileContext pcc = null;
			// The owner POU's signature and its precompile context are needed to resolve the
			// left-hand name of the access.
			ISignature ownerSignature = FindSignature(_stOwner, out pcc);

			if ( ownerSignature != null && pcc != null ) {
				// The left side's text is lower-cased before lookup and is compared lower-case
				// against the type name below.
				string stVarName = compo.Left.ToString().ToLowerInvariant();
				IIdentifierInfo[] identInfos = pcc.GetIdentifierInfo(ownerSignature.ObjectGuid, stVarName);

				if ( identInfos != null && identInfos.Length > 0 ) {
					string stTypeName = identInfos[0].Type.ToString().ToLowerInvariant();

					// The type of the left-hand member is searched as a signature; if found, the
					// right-hand name will be read from that signature's constants.
					_ownerSignature = FindSignature(stTypeName, out pcc);

					// When no signature carries the type's name and the type name equals the
					// variable name, the identifier's own signature is used as the owner.
					if ( _ownerSignature == null && stTypeName.Equals(stVarName) ) {
						// indeed.. it's a FunctionBlock
						_ownerSignature = identInfos[0].Signature;
					}
				}
			}

			// The right side is visited after _ownerSignature is set, so
			// visit(IVariableExpression) can fall back to that signature when the name is not
			// found in the current context.
			compo.Right.AcceptVisitor(this);
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IDeRefAccessExpression)
		//----------------------------------------------------------
		public void visit(IDeRefAccessExpression deref) 
		{
			// Only the base expression is visited, so a dereference evaluates to the constant of
			// its base.
			deref.Base.AcceptVisitor(this);
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IGlobalScopeExpression)
		//----------------------------------------------------------
		public void visit(IGlobalScopeExpression globexp) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IEmptyStatement)
		//----------------------------------------------------------
		public void visit(IEmptyStatement empty) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICaseRangeExpression)
		//----------------------------------------------------------
		public void visit(ICaseRangeExpression caserange) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICaseLabelStatement)
		//----------------------------------------------------------
		public void visit(ICaseLabelStatement caselabel) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ICaseStatement)
		//----------------------------------------------------------
		public void visit(ICaseStatement casest) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IBreakPointStatement)
		//----------------------------------------------------------
		public void visit(IBreakPointStatement bpstate) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IDefineReference)
		//----------------------------------------------------------
		public void visit(IDefineReference defref) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IVariableReference)
		//----------------------------------------------------------
		public void visit(IVariableReference varref) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(ITypeReference)
		//----------------------------------------------------------
		public void visit(ITypeReference typeref) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IPouReference)
		//----------------------------------------------------------
		public void visit(IPouReference pouref) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IDefinedExpression)
		//----------------------------------------------------------
		public void visit(IDefinedExpression defexp) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IPragmaOperatorExpression)
		//----------------------------------------------------------
		public void visit(IPragmaOperatorExpression popexp) 
		{
		}
		
		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IPragmaIfStatement)
		//----------------------------------------------------------
		public void visit(IPragmaIfStatement pifst) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IDefineStatement)
		//----------------------------------------------------------
		public void visit(IDefineStatement defstate) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IHasTypeExpression)
		//----------------------------------------------------------
		public void visit(IHasTypeExpression hastype) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IHasAttributeExpression)
		//----------------------------------------------------------
		public void visit(IHasAttributeExpression hasattribute) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IHasValueExpression)
		//----------------------------------------------------------
		public void visit(IHasValueExpression hasvalue) 
		{
		}

		//----------------------------------------------------------
		// Method:     ConstantEvaluator.visit(IPragmaAssertion)
		//----------------------------------------------------------
		public void visit(IPragmaAssertion assertion) 
		{
		}

		/// <summary>
		/// Searches every precompile context in order and returns the first signature whose OrgName
		/// matches stPouName case-insensitively, returning its context through pcc; both outputs
		/// stay null when nothing matches.
		/// </summary>
		private ISignature FindSignature(string stPouName, out IPreCompileContext pcc) {
			ISignature foundSignature = null;
			// pcc is an out parameter and must be assigned on every path, including when no
			// context or signature matches.
			pcc = null; // just to be save.. set to default

			// due to bug .. function blocks are not listet within the global scope!
			string stOwner = stPouName.ToLowerInvariant();
			IPreCompileContext[] pccs = Core.SystemInstances.LanguageModelMgr.PrecompileContexts;

			if ( pccs != null && pccs.Length > 0 ) {

				int iPccLoop = 0;
				int iSigLoop = 0;
				bool bFound = false;
				// The indexes advance only while nothing is found, so after a match iPccLoop and
				// iSigLoop still point at the matching context and signature.
				while ( iPccLoop < pccs.Length && !bFound ) {
					// Contexts with a null or empty signature list are skipped.
					if ( pccs[iPccLoop].AllSignatures != null && pccs[iPccLoop].AllSignatures.Length > 0 ) {
						iSigLoop = 0;
						while ( !bFound &&  iSigLoop < pccs[iPccLoop].AllSignatures.Length ) {
							if ( pccs[iPccLoop].AllSignatures[iSigLoop].OrgName.ToLowerInvariant().Equals(stOwner) ) {
								bFound = true;
								foundSignature = pccs[iPccLoop].AllSignatures[iSigLoop];
								pcc = pccs[iPccLoop];
							}
							else {
								iSigLoop ++;
							}
						}
					}

					if ( !bFound ) {
						iPccLoop++;
					}
				}
			}

			return foundSignature;
		}

		//----------------------------------------------------------
		// Method:     DetermineConstantValue
		//----------------------------------------------------------
		private int DetermineConstantValue(ISignature signature, string stConstantName) {
			// Finds a constant by case-insensitive name in the signature's Constant list and
			// evaluates its initial expression; it throws ConstantEvaluatorException when the name
			// is absent or has no initial value.
			int iConstValue = 0;

			IVariable[] constants = signature.Constant;
			bool bFound = false;
			int iLoop = 0;
			string stConstName = stConstantName.ToLowerInvariant();
			
			// The loop stops at the first match, so with duplicate names the earliest declared
			// constant wins.
			while ( !bFound && iLoop < constants.Length ) {
				if ( constants[iLoop].Name.ToLowerInvariant().Equals(stConstName)  ) {
					bFound = true;
				}
				else {
					iLoop++;
				}
			}

			if ( bFound ) {
				IExpression init = signature.Constant[iLoop].Initial;
            			
				if ( init == null ) {
					string stMessageFormat = Strings.NoInitialValue_Error;
					throw new ConstantEvaluatorException(
						String.Format(stMessageFormat, signature.Constant[iLoop].Name));
				}
				else {
					// A fresh evaluator keeps this instance's state intact. It receives the same
					// context and owner, so an initializer that names another constant is resolved
					// recursively.
					ConstantEvaluator evaluator = new ConstantEvaluator();
					iConstValue = evaluator.GetValue(init, _guidLanguageModelContext, _stOwner);
				}
			}
			else {
				throw new ConstantEvaluatorException(
					String.Format(Strings.NoConstantValue_Error, stConstantName));
			}
			return iConstValue;
		}

		//----------------------------------------------------------
		// Method:		GetValue
		// Description:	Recursive function to determine the constant
		//				contained within the expression.
		//----------------------------------------------------------
		internal int GetValue(IExpression expr, Guid guidLanguageModelContext, string stOwner) {
			// All per-call state is reset so one instance can be reused; a value or owner from an
			// earlier call must not leak into this one.
			_bFound = false;
			_ownerSignature = null;
			_guidLanguageModelContext = guidLanguageModelContext;
			_stOwner = stOwner;
			
			try {
				// Dispatches to the visit method for the expression's runtime kind; only visits
				// that compute a value set _bFound.
				expr.AcceptVisitor(this);
			} catch {
				// Any exception from the visit, including a ConstantEvaluatorException from
				// DetermineConstantValue or an operand, leads to the single failure below, whose
				// message is built from the expression's text.
				_bFound = false;
			}

			if ( !_bFound ) {
				string stMessageFormat = Strings.NoConstantValue_Error;
				throw new ConstantEvaluatorException(
					String.Format(stMessageFormat, expr.ToString()));
			}

			return _iConstValue;
		}
		
		//----------------------------------------------------------
		// Field members..
		//----------------------------------------------------------
		private int _iConstValue = 0;
		/// <summary>
		/// True only when a visit stored a usable integer in _iConstValue for the current GetValue
		/// call.
		/// </summary>
		private bool _bFound = false;
		/// <summary>
		/// Context GUID in which variable names are first looked up and which is passed to nested
		/// evaluators.
		/// </summary>
		private Guid _guidLanguageModelContext = Guid.Empty;
		/// <summary>
		/// Signature of the left-hand type during component access; null outside it, and reset at
		/// the start of every GetValue.
		/// </summary>
		private ISignature _ownerSignature = null;
		/// <summary>
		/// POU name used as owner when a name is not found in the context; it is matched
		/// case-insensitively by FindSignature.
		/// </summary>
		private string _stOwner = null;
	}
}
