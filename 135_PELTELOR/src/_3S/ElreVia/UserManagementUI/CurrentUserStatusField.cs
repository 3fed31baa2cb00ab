/*
 * Supplies a status-bar text field that shows who is logged on to the primary project. Text loads
 * two localized labels once, then on every read fetches the session for the project's handle and
 * looks up the user by id. Double-clicking returns a new ChangeUserCommand each time.
 */
using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
    [TypeGuid("{6C58C857-A1E5-4ef7-BFEE-88FDF1056403}")]
    public class CurrentUserStatusField : ITextStatusField
    {
        public int Width
        {
            get { return 240; }
        }

        public ICommand DoubleClickCommand
        {
            get { return new ChangeUserCommand(); }
        }

        public Color BackColor
        {
            get { return Color.Transparent; }
        }

        public Color ForeColor
        {
            get { return Color.Black; }
        }

        public bool Visible
        {
            get { return true; }
        }

        /// <summary>
        /// Localized prefix and fallback, loaded on the first Text read and then reused.
        /// </summary>
        private String _stCurrentUser;
        private String _stNobody;

        public String Text
        {

            get
            {
                if (_stCurrentUser == null)
                {
                    _stCurrentUser = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CurrentUser");
                }
                if (_stNobody == null)
                {
                    _stNobody = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Nobody");
                }

                IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
                // -1 is passed as the handle when no primary project is open.
                int handle = prj != null ? prj.Handle : -1;
                IUser user = null;
                ISession session = Common.UserMgmt.GetSession(handle);
                // ISession4 sessions are resolved by NonPromotedLoggedOnUserId rather than
                // LoggedOnUserId. A null session leaves user null.
                if (session is ISession4)
                {
                    user = Common.UserMgmt.GetUsers(handle)[(session as ISession4).NonPromotedLoggedOnUserId];
                }
                else if (session != null)
                {
                    user = Common.UserMgmt.GetUsers(handle)[session.LoggedOnUserId];
                }
                // For example, prefix "User" and name "Admin" give "User: Admin". With no user,
                // the Nobody text is shown.
                return String.Format("{0}: {1}",_stCurrentUser, user != null ? user.Name : _stNobody );
            }
        }
    }
}
