using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject
{
   /// <summary>
   /// A default image of the visualization styles, extracted to a file.
   /// </summary>
   internal class StylesDefaultImage
   {
      private string _key;
      private string _path;

      internal StylesDefaultImage(string key, string path)
      {
         // These asserts only run in debug builds, so release builds accept null.
         // StylesInitialization sets the key to the zip entry name without its extension.
         Debug.Assert(key != null, "key != null");
         Debug.Assert(path != null, "path != null");
         _key = key;
         _path = path;
      }

      /// <summary>
      /// Key of the image.
      /// </summary>
      internal string Key
      {
         get { return _key; }
      }

      /// <summary>
      /// Path of the extracted image file.
      /// </summary>
      internal string Path
      {
         get { return _path; }
      }
   }
}
