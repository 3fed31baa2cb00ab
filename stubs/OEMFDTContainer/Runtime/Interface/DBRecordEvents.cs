// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the user that locks a record of the frame's
// database, and the event that a record's data changed.
using System;

namespace OEMFDTContainer.Runtime.Interface
{
    public class UserInformation
    {
        public UserInformation(string stUserName)
        {
            UserName = stUserName;
        }

        public string UserName { get; private set; }
    }

    public delegate void DBRecordDataChangedEventHandler(IDBRecord record, UserInformation user, string changedData, string changeInfo);

    public class DBRecordEvents
    {
        public event DBRecordDataChangedEventHandler DataChanged;

        public void OnDataChanged(IDBRecord record, UserInformation user, string changedData, string changeInfo)
        {
            DataChanged?.Invoke(record, user, changedData, changeInfo);
        }
    }
}
