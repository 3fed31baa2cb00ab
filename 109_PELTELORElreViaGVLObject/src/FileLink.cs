/*
 * Persists a file link as an object property: a file name, a LinkType and a tick-count timestamp.
 * The constructor gives every new link an empty name, WriteBeforeCompile linkage and
 * DateTime.MinValue.Ticks (0) as its timestamp, so a fresh link defaults to export.
 */
namespace PELTELOR.ElreVia.GVLObject
{
  using System;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Components;

  #region Using directives


  #endregion

  //the filelink declares the filename of the file and a type, whether
  //the file should be exported into this file before project compilation,
  //or the content should be imported from the file to the declaration

  [TypeGuid ("{0E9188E9-4F07-4676-AFB5-399BCDDBC44B}")]
  [StorageVersion ("3.4.0.0")]
  public class FileLink : GenericObject2, IObjectProperty, IFileLink
  {
    public FileLink ()
    {
      _stFileName = String.Empty;
      _linkType = LinkType.WriteBeforeCompile;
      _lTimestamp = DateTime.MinValue.Ticks;
    }

    public static Guid Guid
    {
      // Reads the Guid by reflection from the class's TypeGuid attribute; the properties control
      // uses it as the key to get, add and remove the link on an object.
      get { return ((TypeGuidAttribute) typeof (FileLink).GetCustomAttributes (typeof (TypeGuidAttribute), false) [0]).Guid; }
    }

    #region IFileLink
    [DefaultSerializationAttribute ("FileName")]
    [StorageVersion ("3.4.0.0")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    public string FileName
    {
      get { return _stFileName; }
      set { _stFileName = value; }
    }

    [DefaultSerializationAttribute ("LinkType")]
    [StorageVersion ("3.4.0.0")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    public LinkType Linkage
    {
      get { return _linkType; }
      set { _linkType = value; }
    }

    [DefaultSerializationAttribute ("lTimeStamp")]
    [StorageVersion ("3.4.0.0")]
    [DefaultDuplication (DuplicationMethod.Reference)]
    public long TimeStamp
    {
      // The properties control resets this to DateTime.MinValue.Ticks, the constructor's value,
      // whenever the name or linkage changes.
      get { return _lTimestamp; }
      set { _lTimestamp = value; }
    }

    #endregion

    public static string FileExtension
    {
      get { return "gvl"; }
    }


    public static string Filter
    {
      // Looked up in the resources on every access, so the dialog filter follows the current
      // localized strings.
      get { return SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "FileLinkFilter"); }
    }

    private string _stFileName;
    private LinkType _linkType;
    private Int64 _lTimestamp;
  }
}
