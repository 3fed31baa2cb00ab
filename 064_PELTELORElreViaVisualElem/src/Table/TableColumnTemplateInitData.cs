using System;

namespace PELTELOR.ElreVia.VisualElem.Table
{
    /// <summary>
    /// The init data of the template element of a table column: a simple element (the type of the
    /// table's cells) of the rectangle kind, named by the column's key, initialized with its defaults.
    /// </summary>
    internal static class TableColumnTemplateInitData
    {
        private const string TEMPLATE_ELEMENT_TYPE = "VisuFbElemSimple";
        private const string TEMPLATE_SUBELEMENT_MEMBER = "m_StaticType";
        private const string TEMPLATE_SUBELEMENT = "Rectangle";

        internal static IVisualElemInitData2 GetInstance(Guid visualizationObjectGuid, string stKey)
        {
            return new VisualElemInitDataWithRepository(TEMPLATE_ELEMENT_TYPE, stKey, visualizationObjectGuid, true,
                new SubElementType(TEMPLATE_SUBELEMENT_MEMBER, TEMPLATE_SUBELEMENT));
        }
    }
}
