// Part of the stand-in for the platform: the SandBar menu item that tells before its items pop up.
using System;

namespace TD.SandBar
{
    public abstract class MenuItemBase : ToolbarItemBase
    {
        public delegate void BeforePopupEventHandler(object sender, MenuPopupEventArgs e);

        public event BeforePopupEventHandler BeforePopup;

        protected virtual void OnBeforePopup(MenuPopupEventArgs e)
        {
            BeforePopup?.Invoke(this, e);
        }
    }
}
