/*
 * Translates in both directions between the additional parameter structure properties and four
 * fixed table column positions. GetColumnIndex returns -1 for any property outside the four
 * handled ones. GetProperty returns the enum's zero value for any index outside 0 to 3, so the two
 * lookups are inverses only for the listed columns.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels {

using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

[TypeGuid( "{9E4E9614-3019-4322-9C49-B4678825303B}" )]
internal sealed class AdditionalParameterStructureTableColumns
                     : IAdditionalParameterStructureColumnLookup {
    /// <summary>
    /// Mandatory sits at 2 and RValue at 3, which matches the order in which the tree table model
    /// adds its columns; the tree table node reads cells with these same constants.
    /// </summary>
    internal const int COLIDX_LVALUE     = 0;
    internal const int COLIDX_TYPE       = 1;
    internal const int COLIDX_MANDATORY  = 2;
    internal const int COLIDX_RVALUE     = 3;

    public int GetColumnIndex( AdditionalParameterStructureProperty prop )
    {
        int iCol = 0;

        switch ( prop )
        {
            case AdditionalParameterStructureProperty.LValue:
                iCol = COLIDX_LVALUE;
                break;
            case AdditionalParameterStructureProperty.Type:
                iCol = COLIDX_TYPE;
                break;
            case AdditionalParameterStructureProperty.RValue:
                iCol = COLIDX_RVALUE;
                break;
            case AdditionalParameterStructureProperty.Mandatory:
                iCol = COLIDX_MANDATORY;
                break;
            default:
                // -1 marks a property that has no column.
                iCol = -1;
                break;
        }

        return iCol;
    }

    public AdditionalParameterStructureProperty GetProperty( int iColumnIndex ) {
        AdditionalParameterStructureProperty prop = default( AdditionalParameterStructureProperty );

        switch ( iColumnIndex) {
            case COLIDX_LVALUE:
                prop = AdditionalParameterStructureProperty.LValue;
                break;
            case COLIDX_TYPE:
                prop = AdditionalParameterStructureProperty.Type;
                break;
            case COLIDX_RVALUE:
                prop = AdditionalParameterStructureProperty.RValue;
                break;
            case COLIDX_MANDATORY:
                prop = AdditionalParameterStructureProperty.Mandatory;
                break;
            default:
                // Any index other than 0 to 3, such as -1 or 4, falls through to the enum's zero
                // value.
                prop = default( AdditionalParameterStructureProperty );
                break;
        }
        return prop;
    }
}
}
