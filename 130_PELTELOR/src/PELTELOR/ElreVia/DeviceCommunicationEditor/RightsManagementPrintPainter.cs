/*
 * Builds a printable report of which user groups hold each device permission on a tree of device
 * rights objects, then draws it page by page. The constructor writes the whole report once into a
 * string, in four sections (view, modify, execute, add/remove children). Each line carries a
 * prefix marker that PrintPage turns into colour, weight and a status word. The string is kept in
 * a StringReader, so each PrintPage call resumes where the previous page stopped. The printing
 * loop calls PrintPage again for as long as it returns true.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal class RightsManagementPrintPainter : IPrintPainter
    {
        /// <summary>
        /// Read position persists between PrintPage calls, so one instance can print the report
        /// only once; after the last page the reader is empty.
        /// </summary>
        private StringReader _reader;

        internal RightsManagementPrintPainter(IDeviceUserManagement userMgmt, IDeviceRightsManagement rightsMgmt)
        {
            if (null == userMgmt)
                throw new ArgumentNullException("userMgmt");

            if (null == rightsMgmt)
                throw new ArgumentNullException("rightsMgmt");

            // The order of these four calls is the order of the sections in the printout; every
            // section walks the same tree from its top-level objects.
            StringBuilder sb = new StringBuilder();
            BuildString(
                sb, 
                DevicePermissions.View, 
                Strings.PermissionView, 
                rightsMgmt.TopLevelObjects, 
                0, 
                userMgmt);
            BuildString(
                sb, 
                DevicePermissions.Modify, 
                Strings.PermissionModify, 
                rightsMgmt.TopLevelObjects, 
                0, 
                userMgmt);
            BuildString(
                sb, 
                DevicePermissions.ExecuteMethod, 
                Strings.PermissionExecute, 
                rightsMgmt.TopLevelObjects, 
                0, userMgmt);
            BuildString(
                sb,
                DevicePermissions.AddRemoveChildren, 
                Strings.PermissionAddRemoveChildren, 
                rightsMgmt.TopLevelObjects, 
                0, 
                userMgmt);
            this._reader = new StringReader(sb.ToString());
        }

        /// <summary>
        /// Writes one section heading, then the objects one indent level deeper. It is called here
        /// only with nIndent 0, so headings have no indent.
        /// </summary>
        private static void BuildString(StringBuilder sb, DevicePermissions permission, string stPermission,
            IDeviceRightsObject[] objects, int nIndent, IDeviceUserManagement userMgmt)
        {
            Debug.Assert(null != sb);
            Debug.Assert(null != stPermission);			// !!! can be StringEmpty

            // The "*" goes before any indent spaces, so that PrintPage can recognise a heading
            // with StartsWith.
            sb.Append("*");
            for (int n = 0; n < nIndent; n++)
                sb.Append("     ");
            sb.AppendLine(stPermission);

            BuildString(sb, permission, objects, nIndent + 1, userMgmt);
        }

        /// <summary>
        /// Walks the object tree depth first, adding five spaces per level. Each object gets its
        /// name line, then one status line per group in userMgmt.GroupList, then its children one
        /// level deeper. For example, a top-level object at level 1 gets 5 spaces, and its group
        /// lines get 10. A null array adds nothing, which ends the recursion at leaves.
        /// </summary>
        private static void BuildString(StringBuilder sb, DevicePermissions permission, 
            IDeviceRightsObject[] objects, int nIndent, IDeviceUserManagement userMgmt)
        {
            Debug.Assert(null != sb);
            Debug.Assert(null != userMgmt);
            DevicePermissions allow = default(DevicePermissions);
            DevicePermissions deny = default(DevicePermissions);

            if (null != objects)
            {
                foreach (IDeviceRightsObject obj in objects)
                {
                    // indent for object name
                    for (int n = 0; n < nIndent; n++) 
                        sb.Append("     ");
                    // Name lines carry no marker, so PrintPage draws them in the black regular
                    // font.
                    sb.AppendLine(obj.Name);

                    foreach (IDeviceGroup group in userMgmt.GroupList)
                    {
                        string stPermStatus;	// "xxx", "---" or "+++"
                        // Allow is tested before deny, so a permission present in both masks
                        // prints as granted. Every bit of permission must be set to match. If no
                        // entry exists for the group, the status is not defined.
                        if (obj.GetPermissions(group.Name, out allow, out deny))
                        {
                            if ((allow & permission) == permission)
                                stPermStatus = "+++";
                            else if ((deny & permission) == permission)
                                stPermStatus = "---";
                            else
                                stPermStatus = "xxx";
                        }
                        else
                        {
                            stPermStatus = "xxx";
                        }
                        // The three-character marker comes before the indent, so PrintPage can
                        // strip exactly three characters and keep the spaces.
                        sb.Append(stPermStatus);

                        // indent for group name
                        for (int n = 0; n < nIndent + 1; n++)
                            sb.Append("     ");

                        sb.AppendLine(String.Format(Strings.Group, group.Name));
                    }

                    BuildString(sb, permission, obj.ChildObjects, nIndent + 1, userMgmt);
                }
            }
        }

        #region IPrintPainter Members

        public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
        {
            using (Font fnt = new Font(FontFamily.GenericSansSerif, 8.25f))
            {
                using (Font boldFnt = new Font(fnt, FontStyle.Bold))
                {
                    string text = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_";
                    // compute text height
                    int textHeight = (g.MeasureString(text, fnt)).ToSize().Height + 1;
                    int y = pageRect.Top;

                    while (this._reader.Peek() >= 0)
                    {
                        // The fit test runs before ReadLine, so a line that does not fit stays in
                        // the reader for the next page. Returning true signals that more pages
                        // follow.
                        if (y + textHeight > pageRect.Bottom)
                        {
                            nConsumedHeight = y - pageRect.Top;
                            return true;
                        }

                        text = this._reader.ReadLine();

                        bool bBold;
                        Brush foreBrush;
                        if (text.StartsWith("+++"))
                        {
                            // Only the marker is removed, so the leading indent spaces survive and
                            // the status word is appended after the group text.
                            text = text.Substring(3) + ": " + Strings.Granted;
                            foreBrush = Brushes.Green;
                            bBold = false;
                        }
                        else if (text.StartsWith("---"))
                        {
                            text = text.Substring(3) + ": " + Strings.Denied;
                            foreBrush = Brushes.Red;
                            bBold = false;
                        }
                        else if (text.StartsWith("xxx"))
                        {
                            text = text.Substring(3) + ": " + Strings.NotDefined;
                            foreBrush = Brushes.Gray;
                            bBold = false;
                        }
                        else if (text.StartsWith("*"))
                        {
                            text = text.Substring(1);
                            foreBrush = Brushes.Black;
                            bBold = true;
                        }
                        else
                        {
                            foreBrush = Brushes.Black; // it should not get here, just to be sure
                            bBold = false;
                        }
                        // Every line starts at the left margin; its visible indentation comes only
                        // from the leading spaces.
                        g.DrawString(text, bBold ? boldFnt : fnt, foreBrush, pageRect.Left, y);

                        y += textHeight;
                    }
                    // Reached once the reader is exhausted, so returning false tells the caller
                    // that this page is the last.
                    nConsumedHeight = y - pageRect.Top;
                    return false;
                } // using (Font boldFnt = ...
            } // using (Font fnt = ...
        }

        #endregion
    }
}
