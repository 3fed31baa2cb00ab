/*
 * Makes one shared instance that extracts the style default images from an embedded zip resource
 * into a temporary folder and lists each file by its name without extension. Initialization waits
 * until the engine system instance is available: it runs straight from the constructor if the
 * engine is already there, or otherwise from the SystemInstanceCreated event, after which the
 * handler is removed. When the engine exits, the folder is deleted. StylesHelper reads the
 * resulting list when it fills image pools.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PELTELOR.ElreVia.Compression.Zip;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
   /// <summary>
   /// Extracts the default images of the visualization styles into a temporary directory.
   /// </summary>
   [SystemInterface("PELTELOR.ElreVia.VisualObject.StylesInitialization")]
   [TypeGuid("{3F8A2307-91FE-4EA8-8A4D-3661F9E1EAD3}")]
   public class StylesInitialization
   {
      private static StylesInitialization s_Singleton;
      private string _stylesTempDir;
      private List<StylesDefaultImage> _defaultImages = new List<StylesDefaultImage>();

      public StylesInitialization()
      {
         // A second construction throws, and s_Singleton is set before initialization, so
         // Singleton is non-null even while extraction is still waiting for the engine.
         if (s_Singleton != null)
         {
            throw new InvalidOperationException("There must be only one instance of StylesInitialization");
         }
         s_Singleton = this;
         if (NeededSystemInstancesAvailable())
         {
            Initialize();
            return;
         }
         ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
      }

      internal static StylesInitialization Singleton
      {
         get { return s_Singleton; }
      }

      /// <summary>
      /// Returns the live list, which stays empty until extraction has run.
      /// </summary>
      internal IEnumerable<StylesDefaultImage> GetDefaultImages()
      {
         return _defaultImages;
      }

      internal string TemporaryDirectory
      {
         get { return _stylesTempDir; }
      }

      private void OnSystemInstanceCreated(object sender, EventArgs e)
      {
         if (NeededSystemInstancesAvailable())
         {
            Initialize();
            // Removal works because a new delegate for the same method and target compares equal
            // to the one that was added.
            ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
         }
      }

      private void Initialize()
      {
         SystemInstances.Engine.Exiting += new EngineStateHandler(OnExiting);
         ExtractImages();
      }

      private void ExtractImages()
      {
         IEngine8 engine8 = SystemInstances.Engine as IEngine8;

         if (engine8 != null)
         {
            // Uses the engine's temporary file service when it implements IEngine8; otherwise it
            // creates a GUID-named folder under the system temp path itself.
            _stylesTempDir = engine8.TemporaryFileService.GetTempFolder("VisuStyleDefaultImages_" + Guid.NewGuid().ToString());
         }
         else
         {
            _stylesTempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_stylesTempDir);
         }
         ExtractStyleDefaultImages(_stylesTempDir);
      }

      private void OnExiting()
      {
         try
         {
            // Deletes the folder and all extracted files; any exception is ignored, so failing to
            // delete never disturbs engine exit.
            Directory.Delete(_stylesTempDir, true);
         }
         catch
         {
         }
      }

      private bool NeededSystemInstancesAvailable()
      {
         return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
      }

      private void ExtractStyleDefaultImages(string destinationFolder)
      {
         using (Stream resourceStream = typeof(StylesHelper).Assembly.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.StyleDefaultImages.StyleDefaultImages.zip"))
         {
            ZipFile zipFile = new ZipFile(resourceStream);

            foreach (ZipEntry entry in zipFile)
            {
               Stream inputStream = zipFile.GetInputStream(entry);
               string stFilePath = Path.Combine(destinationFolder, entry.Name);

               try
               {
                  // FileMode.Create overwrites a file of the same name.
                  using (FileStream fileStream = File.Open(stFilePath, FileMode.Create))
                  {
                     Utilities.CopyStream(inputStream, fileStream);
                  }
                  // An image is listed only after its file was written; an IOException skips just
                  // that entry, which is then missing from the defaults.
                  _defaultImages.Add(new StylesDefaultImage(Path.GetFileNameWithoutExtension(entry.Name), stFilePath));
               }
               catch (IOException ex)
               {
                  Debug.WriteLine("Writing default style image " + entry.Name + " failed: " + ex.Message);
               }
            }
            zipFile.Close();
         }
      }
   }
}
