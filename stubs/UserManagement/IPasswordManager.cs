// Part of the stand-in for the platform: the password manager component ({6FCF50D5-...}), which stores
// login credentials under a master password. No part supplies it and the stand-in has none, so its
// callers find none.
namespace PELTELOR.ElreVia.UserManagement
{
    public interface IPasswordManager
    {
        bool CheckMasterPassword(string stMasterPassword);
        void ChangeMasterPassword(string stOldMasterPassword, string stNewMasterPassword);
        bool RemovePassword(string stSubject, string stUserName);
    }
}
