/*
 * Keeps an image pool named by StyleImagePoolName in step with a visualization style, either for
 * one visual manager (found among the sub-objects of its parent application) or for a project
 * (found among parentless objects). The instance path uses the visual manager's style and GUIDs
 * hashed from the application GUID; the static "Pool" path uses the project style, random GUIDs
 * and an exclude-from-build property. Both paths end in FillImagePoolFromStyle, which empties the
 * pool and refills it from the style's image entries, plus default images from
 * StylesInitialization when CompilerVersions.GE_V35_1 holds. A static counter marks when such a
 * refill is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualObject
{
   /// <summary>
   /// Keeps the image pool of the visualization style up to date.
   /// </summary>
   internal class StylesHelper
   {
      internal const string StyleImagePoolName = "__VisualizationStyle";

      private IVisualManagerObject _vmo;
      /// <summary>
      /// Incremented and decremented around each FillImagePoolFromStyle call, so it is non-zero
      /// only while this class is rewriting a pool; being static, it covers every instance and the
      /// static paths alike.
      /// </summary>
      private static int s_iOurModifications;

      internal StylesHelper(IVisualManagerObject vmo)
      {
         Debug.Assert(vmo != null, "vmo != null");
         _vmo = vmo;
      }

      internal void AssureImagePoolUpToDate()
      {
         string stStyle = GetStyle();
         IMetaObjectStub imagePoolStub = SearchImagePool();

         // With no style and CompilerVersions.LT_V35_1, an existing pool is deleted rather than
         // refilled; under GE_V35_1 the same case falls through and refills it with default images
         // only.
         if (stStyle == null && CompilerVersions.LT_V35_1 && imagePoolStub != null)
         {
            SystemInstances.ObjectMgr.RemoveObject(imagePoolStub.ProjectHandle, imagePoolStub.ObjectGuid);
            InvalidateVisuManagerLanguageModel();
            return;
         }
         if (imagePoolStub == null)
         {
            // CreateImagePoolIfNecessary may still create nothing when there is no style and
            // GE_V35_1 does not hold.
            CreateImagePoolIfNecessary();
            return;
         }
         FillImagePoolFromStyle(imagePoolStub.ProjectHandle, imagePoolStub.ObjectGuid, stStyle, false);
      }

      internal static void AssurePoolImagePoolUpToDate(int nProjectHandle)
      {
         string stStyle = GetPoolStyle(nProjectHandle);
         IMetaObjectStub imagePoolStub = SearchPoolImagePool(nProjectHandle);

         if (stStyle == null && CompilerVersions.LT_V35_1 && imagePoolStub != null)
         {
            SystemInstances.ObjectMgr.RemoveObject(imagePoolStub.ProjectHandle, imagePoolStub.ObjectGuid);
            return;
         }
         if (imagePoolStub == null)
         {
            CreatePoolImagePoolIfNecessary(nProjectHandle);
            return;
         }
         FillImagePoolFromStyle(imagePoolStub.ProjectHandle, imagePoolStub.ObjectGuid, stStyle, false);
      }

      private void InvalidateVisuManagerLanguageModel()
      {
         // Called after the instance path creates or removes the pool; the static pool path never
         // calls it.
         SystemInstances.LanguageModelMgr.PutLanguageModel((ILanguageModelProvider)_vmo, false);
      }

      internal void CreateImagePoolIfNecessary()
      {
         string stStyle = GetStyle();

         // A pool is created without a style only under GE_V35_1, where it then holds just the
         // default images.
         if (stStyle != null || CompilerVersions.GE_V35_1)
         {
            CreateImagePool(stStyle, ProjectHandle, AppGuid, DeriveLMGuids(), false);
            InvalidateVisuManagerLanguageModel();
         }
      }

      private static void CreateImagePool(string stStyle, int nProjectHandle, Guid gdParent, Guid[] lmGuids, bool excludeFromBuild)
      {
         IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Guids.ImagePoolFactory);
         IImagePoolObject3 imagePool = (IImagePoolObject3)factory.Create(new string[] { "6" });

         Debug.Assert(imagePool != null, "imagePool != null");
         // Exactly four GUIDs are expected; the fourth is passed to the add call together with the
         // parent GUID and the pool name.
         Debug.Assert(lmGuids.Length == 4, "lmGuids.Length == 4");
         imagePool.SetLanguageModelGuids(lmGuids);

         Guid gdImagePool;
         IObjectManager3 objectManager3 = SystemInstances.ObjectMgr as IObjectManager3;

         // Uses AddObjectUnchecked when the object manager implements IObjectManager3 and falls
         // back to AddObject otherwise; the resulting GUID is what gets filled.
         if (objectManager3 != null)
         {
            gdImagePool = objectManager3.AddObjectUnchecked(nProjectHandle, gdParent, lmGuids[3], (IObject)imagePool, StyleImagePoolName, -1);
         }
         else
         {
            gdImagePool = SystemInstances.ObjectMgr.AddObject(nProjectHandle, gdParent, lmGuids[3], (IObject)imagePool, StyleImagePoolName, -1);
         }
         factory.ObjectCreated(nProjectHandle, gdImagePool);
         FillImagePoolFromStyle(nProjectHandle, gdImagePool, stStyle, excludeFromBuild);
      }

      internal static void CreatePoolImagePoolIfNecessary(int nProjectHandle)
      {
         string stStyle = GetPoolStyle(nProjectHandle);

         if (stStyle != null || CompilerVersions.GE_V35_1)
         {
            // Fresh random GUIDs are used here, so each new project pool gets different ones,
            // while the instance path derives repeatable ones.
            Guid[] lmGuids = new Guid[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            // Guid.Empty as parent makes the pool a top-level object, which is what
            // SearchPoolImagePool looks for; true adds the exclude-from-build property.
            CreateImagePool(stStyle, nProjectHandle, Guid.Empty, lmGuids, true);
         }
      }

      private static string GetPoolStyle(int nProjectHandle)
      {
         string stStyleInfo;
         IVisualizationStyle style = Common.StyleUtilities.DeriveStyle(nProjectHandle, Guid.Empty, out stStyleInfo);

         if (style != null)
         {
            return style.Identification.DisplayName;
         }
         return null;
      }

      /// <summary>
      /// Builds a chain of four GUIDs: the first is the MD5 hash of AppGuid's bytes, and each later
      /// one is the MD5 hash of the one before it, so the same application always yields the same
      /// four values.
      /// </summary>
      private Guid[] DeriveLMGuids()
      {
         MD5 md5 = new MD5CryptoServiceProvider();
         Guid gdCurrent = AppGuid;
         Guid[] lmGuids = new Guid[4];

         for (int i = 0; i < lmGuids.Length; i++)
         {
            byte[] bts = md5.ComputeHash(gdCurrent.ToByteArray());
            Debug.Assert(bts.Length == 16, "bts.Length == 16");
            // Clears the upper four bits of byte 7 of each hash before it becomes a GUID and the
            // input to the next round.
            bts[7] &= 15;
            gdCurrent = new Guid(bts);
            lmGuids[i] = gdCurrent;
         }
         return lmGuids;
      }

      private static void FillImagePoolFromStyle(int nProjectHandle, Guid gdImagePool, string stStyle, bool addExcludeFromBuildProperty)
      {
         IMetaObject metaObject = null;

         try
         {
            s_iOurModifications++;
            metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, gdImagePool);
            IImagePoolObject3 imagePool = (IImagePoolObject3)metaObject.Object;

            // Removes the item at index 0 until Count is zero, so every refill starts from an
            // empty pool and leaves no items from an earlier style behind.
            while (((IImagePoolObject)imagePool).Count > 0)
            {
               ((IImagePoolObject)imagePool).Remove(((IImagePoolObject)imagePool)[0]);
            }

            // A style name the repository cannot find is treated like no style at all.
            IVisualizationStyle style = stStyle != null ? Common.VisualStylesRepository.FindStyle(stStyle) : null;

            if (style != null)
            {
               foreach (IVisualizationStyleEntry entry in style.StyleEntries)
               {
                  if (entry.Type == VisualizationStyleEntryType.Image)
                  {
                     IVisualizationStyleImage styleImage = (IVisualizationStyleImage)entry.Value;
                     AddImageToImagePool(imagePool, entry.Key, styleImage.ImageFilePath);
                  }
               }
               if (CompilerVersions.GE_V35_1)
               {
                  // Default images are keyed case-insensitively, so a later default with the same
                  // key replaces an earlier one, and the remaining defaults are added in sorted
                  // key order.
                  SortedDictionary<string, StylesDefaultImage> defaultImages = new SortedDictionary<string, StylesDefaultImage>(StringComparer.OrdinalIgnoreCase);

                  foreach (StylesDefaultImage defaultImage in StylesInitialization.Singleton.GetDefaultImages())
                  {
                     defaultImages[defaultImage.Key] = defaultImage;
                  }
                  foreach (IVisualizationStyleEntry entry in style.StyleEntries)
                  {
                     if (entry.Type == VisualizationStyleEntryType.Image)
                     {
                        // Drops every default whose key the style already supplies as an image;
                        // for example, with defaults "Arrow" and "Box" and a style image "arrow",
                        // only "Box" is added from the defaults.
                        defaultImages.Remove(entry.Key);
                     }
                  }
                  foreach (StylesDefaultImage defaultImage in defaultImages.Values)
                  {
                     AddImageToImagePool(imagePool, defaultImage.Key, defaultImage.Path);
                  }
               }
            }
            else if (CompilerVersions.GE_V35_1)
            {
               foreach (StylesDefaultImage defaultImage in StylesInitialization.Singleton.GetDefaultImages())
               {
                  AddImageToImagePool(imagePool, defaultImage.Key, defaultImage.Path);
               }
            }

            // Added on every refill, whether or not any images were found.
            IImagePoolObjectProperty imagePoolProperty = (IImagePoolObjectProperty)ComponentManager.Singleton.CreateInstance(Guids.ImagePoolObjectProperty);
            imagePoolProperty.DownloadOnlyUsedImages = true;
            metaObject.AddProperty((IObjectProperty)imagePoolProperty);

            if (addExcludeFromBuildProperty)
            {
               IBuildProperty buildProperty = (IBuildProperty)ComponentManager.Singleton.CreateInstance(Guids.BuildProperties);

               // Sets ExcludeFromBuildLocal when the property supports IBuildProperty3, otherwise
               // ExcludeFromBuild.
               if (buildProperty is IBuildProperty3)
               {
                  ((IBuildProperty3)buildProperty).ExcludeFromBuildLocal = true;
               }
               else
               {
                  buildProperty.ExcludeFromBuild = true;
               }
               metaObject.AddProperty((IObjectProperty)buildProperty);
            }
         }
         finally
         {
            // The object is written back only if GetObjectToModify succeeded; the counter is
            // decremented even when an exception escapes.
            if (metaObject != null)
            {
               SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
            }
            s_iOurModifications--;
         }
      }

      private static void AddImageToImagePool(IImagePoolObject3 imagePool, string id, string path)
      {
         Debug.Assert(imagePool != null, "imagePool != null");
         imagePool.AddNewItem(id, path, false, true, AutoUpdateMode.Never);
      }

      private string GetStyle()
      {
         // Returns null when the view settings do not implement IVisualManagerViewSettings5, which
         // the callers treat the same as having no style.
         IVisualManagerViewSettings5 viewSettings = _vmo.ViewSettings as IVisualManagerViewSettings5;

         if (viewSettings == null)
         {
            return null;
         }
         return viewSettings.VisualizationStyle;
      }

      private IMetaObjectStub SearchImagePool()
      {
         // Only direct sub-objects of the application are checked, and the first image pool with
         // the style pool name is returned.
         IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, AppGuid);

         foreach (Guid gdSubObject in appStub.SubObjectGuids)
         {
            IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(appStub.ProjectHandle, gdSubObject);
            if (IsStylesImagePool(subStub))
            {
               return subStub;
            }
         }
         return null;
      }

      private static IMetaObjectStub SearchPoolImagePool(int nProjectHandle)
      {
         foreach (Guid gdObject in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
         {
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
            // Only parentless objects count, so a pool created by the instance path under an
            // application is never returned here.
            if (stub.ParentObjectGuid == Guid.Empty && IsStylesImagePool(stub))
            {
               return stub;
            }
         }
         return null;
      }

      private static bool IsStylesImagePool(IMetaObjectStub mos)
      {
         Debug.Assert(mos != null, "mos != null");
         if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType) && mos.Name == StyleImagePoolName)
         {
            return true;
         }
         return false;
      }

      private int ProjectHandle
      {
         get { return ((IObject)_vmo).MetaObject.ProjectHandle; }
      }

      private Guid AppGuid
      {
         // The application is taken to be the parent of the visual manager's own meta object.
         get { return ((IObject)_vmo).MetaObject.ParentObjectGuid; }
      }

      internal static bool PreventImagePoolModifications()
      {
         // Returns true only while no FillImagePoolFromStyle call is running.
         return s_iOurModifications == 0;
      }
   }
}
