/*
 * Lays an array type out as a table. For a one-dimensional array of elementary, user-defined or
 * pointer elements, rows run along the single dimension. For two dimensions, rows run along
 * dims[1] and columns along dims[0], with at most two dimensions accepted. For an array of arrays,
 * the outer dimension gives the columns, and the rows come from a second provider built for the
 * inner array by TableDataProviderFactory. User-defined and pointed-to types likewise take column
 * counts, names or types from such a provider. Bound values come from EvaluateExpression, which
 * wraps evaluation errors in ArrayBoundsException. SetType must be called before any other member,
 * because all of them read _type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using LoMUtil=PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.VisualElem.Table.Obsolete;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.VisualElem.Table.Exceptions;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Conceptual interface for data of an Array-Table.
    /// </summary>
    internal sealed class ArrayTableDataProvider : AbstractTableDataProvider
    {
        /// <summary>
        /// Holds the type passed to SetType. It stays null until SetType is called.
        /// </summary>
        private IArrayType _type;

        /// <summary>
        /// Set the internal type, for which to generate table data.
        /// </summary>
        /// <param name="type">The internal type to visualize in the table.</param>
        public override void SetType(IType type)
        {
            // The assertion exists only in debug builds. In a release build the as cast stores
            // null for any type that is not IArrayType.
            Debug.Assert(type is IArrayType, "No IArrayType passed");
            _type = type as IArrayType;
        }

        /// <summary>
        /// Determine the row index of the first row.
        /// </summary>
        /// <returns></returns>
        public override int GetFirstRowIndex()
        {
            // Stays 0 when the base type falls into none of the branches below.
            int iFirstRowIndex = 0;
            IArrayDimension[] dims = _type.Dimensions;
            IType baseType = _type.Base;
            // ARRAY OF ARRAY
            if (IsBaseDataType(baseType.Class) || baseType is IUserdefType || baseType is IPointerType)
            {
                int iCountDimension = dims.Length;
                // Example: with dims[0] bounds 1..3 and dims[1] bounds 5..9, the first row index
                // is 5, taken from dims[1]. For a single dimension 0..7, it is 0, taken from
                // dims[0].
                switch (iCountDimension)
                {
                    case 1:
                        iFirstRowIndex = GetLowerBoundValue(dims[0]);
                        break;
                    case 2:
                        iFirstRowIndex = GetLowerBoundValue(dims[1]);
                        break;
                    default:
                        // Arrays with three or more dimensions cannot be mapped onto rows and
                        // columns.
                        throw new InvalidArrayDimensionsException();
                }
            }
            else if (baseType is IArrayType)
            {
                // The inner array's provider is asked again, so nested levels resolve recursively
                // down to the first non-array base.
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                iFirstRowIndex = tableDataProvider.GetFirstRowIndex(); /// There may be more than one dimensions.
            }

            return iFirstRowIndex;
        }
        /// <summary>
        /// Determine the column index of the first column.
        /// </summary>
        /// <returns></returns>
        public override int GetFirstColumnIndex()
        {
            int iFirstColumnIndex = 0;
            IArrayDimension[] dims = _type.Dimensions;
            IType baseType = _type.Base;

            // A pointer base type matches none of these branches, so its first column index stays
            // 0.
            if (IsBaseDataType(baseType.Class))
            {
                int iCountDimension = dims.Length;
                switch (iCountDimension)
                {
                    case 1:
                        // A one-dimensional elementary array is shown as a single column, so its
                        // column index starts at 0.
                        iFirstColumnIndex = 0;
                        break;
                    case 2:
                        // With dims[0] bounds 1..3, the first column index is 1.
                        iFirstColumnIndex = GetLowerBoundValue(dims[0]);
                        break;
                    default:
                        throw new InvalidArrayDimensionsException();
                }
            }
            else if (baseType is IUserdefType)
            {
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                iFirstColumnIndex = tableDataProvider.GetFirstColumnIndex(); /// There may be more than one dimensions.
            }
            else if(baseType is IArrayType)
            {
                // For an array of arrays, columns run along the outer dims[0], whatever the outer
                // dimension count.
                iFirstColumnIndex = GetLowerBoundValue(dims[0]);
            }

            return iFirstColumnIndex;
        }

        /// <summary>
        /// Determine the count of columns.
        /// </summary>
        /// <returns></returns>
        public override int GetColumnCount()
        {
            int iCountColumns = 0;
            IArrayDimension[] dims = _type.Dimensions;
            IType baseType = _type.Base;

            if (IsBaseDataType(baseType.Class))
            {
                int iCountDimension = dims.Length;
                switch (iCountDimension)
                {
                    case 1:
                        // One dimension of elementary values gives exactly one column.
                        iCountColumns = 1;
                        break;
                    case 2:
                        // Example: dims[0] bounds 1..3 give GetRange = 3 - 1 + 1 = 3 columns.
                        iCountColumns = GetRange(dims[0]);
                        break;
                    default:
                        throw new InvalidArrayDimensionsException();
                }
            }
            else if (baseType is IUserdefType)
            {
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                // For a user-defined base type, the column count is whatever the base type's own
                // provider reports.
                iCountColumns = tableDataProvider.GetColumnCount(); /// There may be more than one dimensions.
            }
            else if (baseType is IArrayType)
            {
                // The outer dimension's size gives the columns, while the inner array supplies the
                // rows.
                iCountColumns = GetRange(dims[0]);
            }
            else if (baseType is IPointerType)
            {
                int iCountDimension = dims.Length;

                switch(iCountDimension)
                {
                    case 1:
                        {
                            // A one-dimensional array of pointers takes its columns from a
                            // provider built for the pointed-to type, not for the pointer.
                            IPointerType pointer = (IPointerType)baseType;
                            ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(pointer.Base, VisualizationContext, GetVariableName());
                            iCountColumns = tableDataProvider.GetColumnCount();
                            break;
                        }
                    case 2:
                        {
                            iCountColumns = GetRange(dims[0]);
                            break;
                        }
                    default:
                        throw new InvalidArrayDimensionsException();
                }
            }
            else
            {
                // Base types outside the four handled kinds are rejected, with the type's text in
                // the exception.
                throw new UnsupportedBaseTypeException(baseType.ToString());
            }

            return iCountColumns;
        }
        /// <summary>
        /// Determine the count of rows.
        /// </summary>
        /// <returns></returns>
        public override int GetRowCount()
        {
            int iCountRows = 0;
            IArrayDimension[] dims = _type.Dimensions;
            IType baseType = _type.Base;

            // Uses the same grouping as GetFirstRowIndex, so the first row index and the row count
            // refer to the same dimension.
            if(IsBaseDataType(baseType.Class) || baseType is IUserdefType || baseType is IPointerType)
            {
                 int iCountDimension = dims.Length;
                 switch (iCountDimension)
                 {
                     case 1:
                         iCountRows = GetRange(dims[0]);
                         break;
                     case 2:
                         // Example: dims[1] bounds 5..9 give 9 - 5 + 1 = 5 rows.
                         iCountRows = GetRange(dims[1]);
                         break;
                     default:
                         throw new InvalidArrayDimensionsException();
                 }
            }
            else if (baseType is IArrayType)
            {
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                // For an array of arrays, the rows come from the inner array's provider.
                iCountRows = tableDataProvider.GetRowCount(); /// There may be more than one dimension.
            }
            else
            {
                throw new UnsupportedBaseTypeException(baseType.ToString());
            }

            return iCountRows;
        }

        /// <summary>
        /// Get the name of the column at the given index.
        /// </summary>
        /// <param name="iColumnIndex">The index of the column.</param>
        /// <returns>The name of the column.</returns>
        public override string GetColumnName(int iColumnIndex, bool bFullyQualified)
        {
            // The name is the variable name plus an accessor. The literal text INDEX stands in for
            // the row position, and the column position is filled in as a number where one
            // applies.
            StringBuilder sb = new StringBuilder();
            sb.Append(GetVariableName());

            int iAccessor = 0;

            IArrayDimension[] dims = _type.Dimensions;
            IType baseType = _type.Base;
            if (IsBaseDataType(baseType.Class))
            {
                int iCountDimension = dims.Length;
                switch (iCountDimension)
                {
                    case 1:
                        // A one-dimensional elementary array has only one column, so iColumnIndex
                        // is not used.
                        sb.Append("[INDEX]");
                        break;
                    case 2:
                        // iColumnIndex is zero-based, so the lower bound is added. Example:
                        // variable a, dims[0] bounds 1..3 and column 2 give a[3,INDEX].
                        iAccessor = GetLowerBoundValue(dims[0]) + iColumnIndex;
                        sb.Append("[").Append(iAccessor).Append(",INDEX]");
                        break;
                    default:
                        throw new InvalidArrayDimensionsException();
                }
            }
            else if (baseType is IUserdefType)
            {
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                sb.Append("[INDEX]");

                // The member part comes from the base type's provider. A leading dot is added only
                // when it is missing, so a returned name m gives a[INDEX].m.
                String strColumnName = tableDataProvider.GetColumnName(iColumnIndex, false);
                if(!strColumnName.StartsWith("."))
                {
                    sb.Append(".");
                }
                sb.Append(strColumnName);
            }
            else if (baseType is IArrayType)
            {
                iAccessor = GetLowerBoundValue(dims[0]) + iColumnIndex;
                // Example: outer bounds 1..3 and column 0 give a[1][INDEX].
                sb.Append("[").Append(iAccessor).Append("][INDEX]");
            }
            else if(baseType is IPointerType)
            {
                int iCountDimension = dims.Length;

                switch(iCountDimension)
                {
                    case 1:
                        {
                            // The caret dereferences the pointer element before the member part is
                            // appended.
                            sb.Append("[INDEX]^");

                            IPointerType pointer = (IPointerType)baseType;
                            // The pointer is replaced by the type it references, so the provider
                            // below describes the target's columns.
                            baseType = pointer.Base;             // replace Pointer by referenced Type
                            ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());

                            String strColumnName = tableDataProvider.GetColumnName(iColumnIndex, false);
                            if (!strColumnName.StartsWith("."))
                            {
                                sb.Append(".");
                            }
                            sb.Append(strColumnName);
                            break;
                        }
                    case 2:
                        {
                            iAccessor = GetLowerBoundValue(dims[0]) + iColumnIndex;
                            // For two dimensions of pointers, no member part follows the
                            // dereference.
                            sb.Append("[").Append(iAccessor).Append(",INDEX]^");

                            break;
                        }
                    default:
                        throw new InvalidArrayDimensionsException();
                }
            }
            else
            {
                throw new UnsupportedBaseTypeException(baseType.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the type of the column at the given index.
        /// </summary>
        /// <param name="iColumnIndex">The index of the column.</param>
        /// <returns>The type of the column.</returns>
        public override TypeClass GetColumnType(int iColumnIndex)
        {
            // Stays None only if an exception is not thrown. Every unhandled base type throws
            // below.
            TypeClass iColumnType = TypeClass.None;

            IType baseType = _type.Base;

            if (IsBaseDataType(baseType.Class))
            {
                // For elementary elements, every column has the element's own type class.
                iColumnType = baseType.Class;
            }
            else if(baseType is IUserdefType)
            {
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(baseType, VisualizationContext, GetVariableName());
                iColumnType = tableDataProvider.GetColumnType(iColumnIndex); /// There may be more than one dimensions
            }
            else if (baseType is IArrayType)
            {
                IArrayType arrayBaseType = baseType as IArrayType;
                // Only one nesting level is looked at. The inner array's base class is returned
                // even if that base is itself composite.
                iColumnType = arrayBaseType.Base.Class;
            }
            else if (baseType is IPointerType)
            {
                IPointerType pointer = (IPointerType)baseType;
                // For pointer elements, the column type is taken from the pointed-to type's
                // provider, per column.
                ITableDataProvider tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(pointer.Base, VisualizationContext, GetVariableName());
                iColumnType = tableDataProvider.GetColumnType(iColumnIndex);
            }
            else
            {
                throw new UnsupportedBaseTypeException(baseType.ToString());
            }

            return iColumnType;
        }

        /// <summary>
        /// Determine if the array type has a base type with dimensions.
        /// </summary>
        /// <returns>True, if the array if composed. False otherwise.</returns>
        public override Boolean HasBaseType()
        {
            // A pointer base type matches no branch and yields false.
            Boolean bIsComposed = false;

            IType baseType = _type.Base;

            if (IsBaseDataType(baseType.Class))
            {
                bIsComposed = true;
            }
            else if (baseType is IUserdefType)
            {
                bIsComposed = false;
            }
            else if (baseType is IArrayType)
            {
                IArrayType arrayBaseType = baseType as IArrayType;
                baseType = arrayBaseType.Base;  // skip resolving arrays, because there are no further dimensions in table model
                // For an array of arrays, the result is true only when the inner array's elements
                // are elementary.
                bIsComposed = IsBaseDataType(baseType.Class);
            }

            return bIsComposed;
        }

        public override ArrayBound[] GetArrayBounds()
        {
            IArrayDimension[] dims = _type.Dimensions;
            // Stays null, not an empty array, when no bound qualifies.
            ArrayBound[] arrayBounds = null;

            List<ArrayBound> lstBounds = new List<ArrayBound>();
            // Both borders of every dimension are checked. Only bounds written as something other
            // than their own value are collected.
            for(int i = 0; i < dims.Length; i++)
            {
                AddArrayBoundIfNeeded(lstBounds, dims[i].LowerBorder);
                AddArrayBoundIfNeeded(lstBounds, dims[i].UpperBorder);
            }

            if(0 < lstBounds.Count)
            {
                arrayBounds = lstBounds.ToArray();
            }
            return arrayBounds;
        }

        /// <summary>
        /// Determine if the type is an array type.
        /// </summary>
        /// <param name="iCountDimensions">Count of dimensions on output.</param>
        /// <param name="baseType">The base type on output.</param>
        /// <returns></returns>
        public override Boolean IsArray(out int iCountDimensions, out IType baseType)
        {
            // Each nested array level adds exactly one, whatever its own dimension count. Example:
            // one outer dimension over an array of INT gives 2, with the INT type as baseType.
            iCountDimensions = _type.Dimensions.Length;
            baseType = _type.Base;
            // To support the ARRAY OF ARRAY
            while (baseType is IArrayType)
            {
                iCountDimensions++;
                baseType = ((IArrayType)baseType).Base;
            }

            return true;
        }

        /// <summary>
        /// Evaluation errors from EvaluateExpression are not caught here and propagate out of
        /// GetArrayBounds.
        /// </summary>
        private void AddArrayBoundIfNeeded(List<ArrayBound> lstBounds, IExpression borderExpression)
        {
            ISignature owningSignature = null;
            ArrayBound arrayBound = new ArrayBound();

            // The identifier is the expression's text, and the value is its evaluated integer.
            arrayBound.BoundIdentifier = String.Format("{0}", borderExpression);
            arrayBound.BoundValue = EvaluateExpression(borderExpression, out owningSignature);

            // A plain literal such as 5 prints the same as its value and is skipped. A named bound
            // that evaluates to 10 is kept.
            if (!(arrayBound.BoundIdentifier.Equals(arrayBound.BoundValue.ToString())))
            {
                // The borderexpession is written as CONST.variable
                if (null != owningSignature && owningSignature.POUType == PELTELOR.ElreVia.Core.LanguageModel.Operator.ConstVariables && borderExpression is IVariableExpression)
                {
                    // Gives an identifier in the form OrgName.name for a constant declared in a
                    // ConstVariables signature.
                    arrayBound.BoundIdentifier = String.Format("{0}.{1}", owningSignature.OrgName, borderExpression);
                }
                lstBounds.Add(arrayBound);
            }

        }

        /// <summary>
        /// Counts the elements of one dimension, bounds inclusive.
        /// </summary>
        private int GetRange(IArrayDimension dimension)
        {
            int iRange = 0;

            IExpression exprLB = dimension.LowerBorder;
            IExpression exprUB = dimension.UpperBorder;

            ISignature owningSignature = null;
            int iLB = EvaluateExpression(exprLB, out owningSignature);
            int iUB = EvaluateExpression(exprUB, out owningSignature);

            // Bounds written in reverse, such as 5..2, are rejected rather than producing a zero
            // or negative size.
            if (iLB > iUB)
            {
                throw new ReverseArrayBoundsException(iLB, iUB);
            }

            // Calculate the range. Remember: the array command must already be sliced along the given ranges.
            iRange = (iUB - iLB) + 1;

            return iRange;
        }

        private int EvaluateExpression(IExpression expr, out ISignature owningSignature)
        {
            try
            {
                // Assigned first so that the fallback branch, which never sets it, still leaves it
                // null.
                owningSignature = null;
                if (null == expr)
                {
                    // This exception is not one of the two types caught below, so it passes
                    // through as it is.
                    throw new ArrayBoundsException(new Exception("Missing border expression"));
                }

                // Uses the system ILanguageModelUtilities instance when one is registered, and
                // otherwise falls back to ConstantEvaluator.
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities).FullName))
                {
                    /// since compiler version 3.3.2.0
                    PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities loMUtils = (PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities).FullName);
                    Debug.Assert(null != loMUtils);

                    LoMUtil.IEvaluationContext context = DetermineLanguageModelContext();
                    Debug.Assert(null != context);

                    // A new evaluator is created on each call, in the context returned by
                    // DetermineLanguageModelContext.
                    LoMUtil.IConstantEvaluator evaluator = loMUtils.PreCompileUtils.CreateConstantEvaluator(context);
                    // Only the IConstantEvaluator2 form can report the signature that owns the
                    // evaluated constant.
                    LoMUtil.IConstantEvaluator2 evaluator2 = evaluator as LoMUtil.IConstantEvaluator2;

                    ILiteralValue literal = null;
                    if (null == evaluator2)
                    {
                        literal = evaluator.Evaluate(expr);
                    }
                    else
                    {
                        literal = evaluator2.Evaluate(expr, ref owningSignature);
                    }

                    Debug.Assert(null != literal);

                    int value = 0;
                    String errorResourceKey = null;
                    // Only integral and bit-string literals are accepted as bounds. Any other kind
                    // gets an error key.
                    if (KindOfLiteral.Integral != literal.KindOf && KindOfLiteral.BitString != literal.KindOf)
                    {
                        errorResourceKey = "NoIntegralConstantValue_Error";
                    }
                    else
                    {
                        Boolean convertOk = false;
                        // convertOk reports whether the literal fits into an int. If it does not,
                        // the overflow key is used.
                        value = literal.GetInt(out convertOk);
                        if (!convertOk)
                        {
                            errorResourceKey = "ConstantValueOverflow_Error";
                        }
                    }

                    // Either error becomes an ArrayBoundsException whose inner exception message
                    // is built from the key.
                    if (null != errorResourceKey)
                    {
                        // since compiler version 3.3.2.0
                        throw new ArrayBoundsException(new Exception(String.Format(errorResourceKey, expr.ToString())));
                    }

                    return value;
                }
                else
                {
                    ConstantEvaluator evaluator = new ConstantEvaluator();
                    // The fallback resolves names using the language model context Guid and
                    // OwnerName.
                    return evaluator.GetValue(expr, VisualizationContext.LanguageModelContextGuid, OwnerName);
                }
            }
            catch (ConstantEvaluatorException ee)
            {
                // Evaluator failures are rewrapped, so callers only need to handle
                // ArrayBoundsException. Other exception types propagate unchanged.
                throw new ArrayBoundsException(ee);
            }
            catch (LoMUtil.LanguageModelUtilitiesException lee)
            {
                throw new ArrayBoundsException(lee);
            }
        }

        /// <summary>
        ///  In contrast to VisualContext, the encapsulationContext must be the signature declaring the array type.
        /// </summary>
        /// <returns></returns>
        private LoMUtil.IEvaluationContext DetermineLanguageModelContext()
        {
            // Precondition: the utilities instance must be registered. EvaluateExpression calls
            // this only on that branch.
            Debug.Assert(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities).FullName));

            PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities loMUtils = (PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelUtilities).FullName);
            Debug.Assert(null != loMUtils);

            // Starts from the visualization's language model context. This context is kept when
            // the variable name is empty or no declaring signature is found.
            LoMUtil.IEvaluationContext context = loMUtils.PreCompileUtils.CreateContext(VisualizationContext.ApplicationGuid, VisualizationContext.LanguageModelContextGuid);

            String strVariableName = GetVariableName();
            if (!String.IsNullOrEmpty(strVariableName))
            {
                Guid encapsulationContextVariable = loMUtils.PreCompileUtils.GetDeclaringSignature(context, strVariableName);
                // A non-empty Guid means the declaring signature was found, and the context is
                // rebuilt on it.
                if (Guid.Empty != encapsulationContextVariable)
                {
                    context = loMUtils.PreCompileUtils.CreateContext(VisualizationContext.ApplicationGuid, encapsulationContextVariable);
                }
            }

            return context;
        }

        private int GetLowerBoundValue(IArrayDimension dimension)
        {
            ISignature owningSignature = null;
            // The owning signature is discarded. Missing, non-integral or overflowing bounds throw
            // ArrayBoundsException.
            return EvaluateExpression(dimension.LowerBorder, out owningSignature);
        }

        /// <summary>
        /// Determine the name of the array variable by cutting off the member accesses.
        /// </summary>
        /// <returns>The name of the array variable.</returns>
        private string OwnerName
        {
            get
            {
                string strArrayVariableName = string.Empty;
                string strVarname = GetVariableName();
                // Split always returns at least one element, so a name without dots is returned
                // whole. For example, arr.field gives arr.
                string[] parseOwnerName = strVarname.Split('.');
                if (parseOwnerName != null && parseOwnerName.Length > 0)
                {
                    strArrayVariableName = parseOwnerName[0];
                }

                return strArrayVariableName;
            }
        }
    }
}
