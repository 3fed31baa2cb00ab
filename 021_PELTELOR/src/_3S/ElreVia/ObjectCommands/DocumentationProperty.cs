/*
 * Holds one documentation string as a property object that can be attached to a meta object.
 * Callers find it by the GUID that the static Guid getter reads from the class's own TypeGuid
 * attribute.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ObjectCommands
{
[TypeGuid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}")]
[StorageVersion("3.4.4.0")]
public class DocumentationProperty : GenericObject2, IDocumentationProperty
{
    #region interface IDocumentationProperty

    /// <summary>
    /// Starts empty, so a new property's Documentation reads "" and not null.
    /// </summary>
    [StorageVersion("3.4.4.0"), DefaultDuplication(DuplicationMethod.Share), DefaultSerialization("Documentation")]
    private string _stDocumentation = string.Empty;

    public string Documentation 
    { 
        get { return _stDocumentation; }
        set { _stDocumentation = value; } 
    }

    #endregion

    #region data info
    /// <summary>
    /// The getter indexes the first match, so the class must keep its TypeGuid attribute.
    /// </summary>
    public static System.Guid Guid  { get { return ((TypeGuidAttribute)typeof(DocumentationProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; } }
    #endregion
}

}
