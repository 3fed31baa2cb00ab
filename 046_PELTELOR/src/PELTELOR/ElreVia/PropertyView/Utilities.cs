using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.PropertyView
{
    /// <summary>
    /// Utility-Methoden-Klasse für diverse statische Funktionen rund um die Controldesign-Erweiterung
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Falls der Font eine größere Char-Höhe als das Rectangle hat, wird ein kleinerer Font (mit 11 
        /// Pixeln Schriftgröße) zurückgegeben
        /// </summary>
        /// <param name="st">der aktuelle Text</param>
        /// <param name="font">der aktuelle Font</param>
        /// <param name="g">Graphics-Objekt</param>
        /// <param name="rect">das Rechteck</param>
        /// <returns>skalierter Font</returns>
        internal static Font LimitFontHeightToRectangle(string st, Font font, Graphics g, Rectangle rect)
        {
            if (st == null)
                throw new ArgumentNullException("st");

            if (font == null)
                throw new ArgumentNullException("font");

            if (g == null)
                throw new ArgumentNullException("g");

            // The 2-pixel margin leaves room inside the box. Any overflow, however large, gets the
            // same fixed 11-pixel font, with no scaling in steps. Callers get a new Font instance
            // in that case and otherwise the very instance they passed in.
            if (g.MeasureString(st, font).Height > rect.Height - 2)
                return new Font(font.Name, 11, font.Style, GraphicsUnit.Pixel);

            return font;
        }
        internal static float FontSizePx2Pt(float fPxSize)
        {
            // Pixels to points at 96 pixels per inch (72/96 = 3/4). For example, 16 px gives 12
            // pt.
            return fPxSize * 3 / 4;
        }
        internal static float FontSizePt2Px(float fPtSize)
        {
            // Inverse of FontSizePx2Pt: 12 pt gives 16 px.
            return fPtSize * 4 / 3;
        }

        /// <summary>
        /// Converts a ColorOrNamedColor into a usable Color structure
        /// </summary>
        /// <remarks>
        /// This function also sets the Color property of such objects if necessary.
        /// If neither a named color nor a color is set, black is used.
        /// </remarks>
        /// <param name="ColValue">The ColorOrNamedColor object to convert</param>
        internal static Color GetColorOrNamedColor(ColorOrNamedColor ColValue)
        {
            // A valid named colour takes precedence and is written back into ColValue.Color,
            // overwriting any stored colour.
            if (NamedColorHelper.IsNamedColor(ColValue.NamedColor))
            {
                ColValue.Color = NamedColorHelper.GetColor(ColValue.NamedColor);
                return (Color)ColValue.Color;
            }

            if (ColValue.Color != null)
                return (Color)ColValue.Color;

            // When nothing is set, black is stored on the object as well as returned, so later
            // calls take the Color branch.
            ColValue.Color = Color.Black;
            return (Color)ColValue.Color;
        }

        #region Class Guids

        internal static class Guids
        {
            static public readonly Guid VisuAccessRightInfo = new Guid("{DDA8FB5A-E974-4696-9C31-85AED5B08E18}");
            static public readonly Guid VisuAccessRightHotkey = new Guid("{A3B6B8FE-0798-47B4-87EC-1B2AF444EB76}");
            /// <summary>
            /// Must stay equal to the TypeGuid attribute on UtilitiesVisuUserMgmt.
            /// </summary>
            static public readonly Guid UtilitiesVisuUserMgmt = new Guid("{977BA4BF-D4CE-4529-99A6-B5FFBF12BF18}");
        }
        #endregion
    }

    #region VisuControlUserMgmt

    [StorageVersion("3.5.3.0")] 
    [TypeGuid("{977BA4BF-D4CE-4529-99A6-B5FFBF12BF18}")]
    public class UtilitiesVisuUserMgmt : IVisuUserMgmtUtilities
    {
        #region IVisuControlUserMgmt Members

        /// <summary>
        /// Checks whether remote usermanagement settings should be valid.
        /// </summary>
        public bool CheckRemoteUserMgmtsSettings(IVisualManagerObject5 visManObjParent, out IVisuUserManagement visuUserMgmtToUse)
        {
            visuUserMgmtToUse = null;
            int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IList<IMetaObjectStub> mosAllApplications = GetAllApplications();

            // only 1 application in the project...
            if (mosAllApplications.Count == 1)
                return false;

            if (visManObjParent.UseLocalUserMgmt)
                return false;

            string strRemoteUserMgmtPath = visManObjParent.RemoteUserMgmtPath;
            if (strRemoteUserMgmtPath == string.Empty)
                return false;

            // The path must contain exactly one dot. Splitting "Device.App" gives two parts, while
            // a name with a further dot gives more and is rejected. Only the application part is
            // matched below, and the device part is never checked.
            string[] referenceArray = strRemoteUserMgmtPath.Split('.');
            // must contain a dot in DeviceName+"."+ApplicationName string
            if (referenceArray.Length != 2)
                return false;

            string strApplicationName = referenceArray[1];
            // application name must be valid
            if (strApplicationName == string.Empty)
                return false;

            foreach (IMetaObjectStub mosAllApplication in mosAllApplications)
            {
                IMetaObject moAllApplication = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, mosAllApplication.ObjectGuid);
                IApplicationObject4 appObj = moAllApplication.Object as IApplicationObject4;
                // Applications are matched by name alone, and the first match that holds a
                // suitable visual manager ends the search.
                if (appObj.ApplicationName != strApplicationName)
                    continue;

                foreach (Guid guidSubObject in mosAllApplication.SubObjectGuids)
                {
                    IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guidSubObject);

                    // The parent's own visual manager is skipped so that it can never select
                    // itself. The first other manager with a visu-usermgmt found in
                    // SubObjectGuids order wins.
                    if (typeof(IVisualManagerObject).IsAssignableFrom(subStub.ObjectType) &&
                        ((IObject)visManObjParent).MetaObject.ObjectGuid != subStub.ObjectGuid)
                    {
                        IMetaObject subObj = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, subStub.ObjectGuid);
                        IVisualManagerObject5 visManObjSub = subObj.Object as IVisualManagerObject5;
                        // 1st visual manager with a visu-usermgmt should be used
                        if (visManObjSub != null && visManObjSub.VisuUserMgmt != null)
                        {
                            visuUserMgmtToUse = visManObjSub.VisuUserMgmt;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
        /// <summary>
        /// Find all applications within the active project
        /// </summary>
        public static IList<IMetaObjectStub> GetAllApplications()
        {
            int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // This walks every object in the primary project and keeps those whose type implements
            // IApplicationObject.
            Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle);
            List<IMetaObjectStub> resultList = new List<IMetaObjectStub>();

            foreach (Guid guid in guids)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guid);
                if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                {
                    resultList.Add(mos);
                    continue;
                }
            }
            return resultList;
        }
    }
    #endregion

    /// <summary>
    /// Only used internally in PropertyView - no need of used public.
    /// </summary>
    internal enum POULibUserMgmtUsage
    {
        None,
        Automatic,
        Specify
    }
}
