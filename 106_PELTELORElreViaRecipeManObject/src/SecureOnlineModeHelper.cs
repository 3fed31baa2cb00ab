/*
 * Asks the user to confirm a recipe write when the application's device is in secure online mode.
 * It follows the chain from project to application object, then to its device object and the
 * device's communication settings. The mode is read either from a typed interface or from a
 * generic XML function call. Any missing link in the chain counts as "not secure", so no prompt is
 * shown.
 */
using System;
using System.Diagnostics;
using System.Xml;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.RecipeManObject
{
  internal class SecureOnlineModeHelper
  {
    #region C'tors

    public SecureOnlineModeHelper(int nProjectHandle, Guid gdApplication)
    {
      _nProjectHandle = nProjectHandle;
      _gdApp = gdApplication;
    }

    #endregion


    #region Internals

    /// <summary>
    /// A null name throws before anything is checked. When the mode is off, the method returns true
    /// without prompting; otherwise it asks Yes/No with No as the default, and only Yes yields
    /// true.
    /// </summary>
    internal bool PromptWriteRecipeIfNecessary(string stRecipeName)
    {
      if (stRecipeName == null)
      {
        throw new ArgumentNullException("stRecipeName");
      }

      if (!IsApplicationInSecureOnlineMode())
      {
        return true;
      }

      // The write-operation text is formatted with the recipe name first and then embedded in the
      // general prompt text.
      string stFormat = string.Format(Strings.WriteRecipeOperation, stRecipeName);
      string stText = string.Format(Strings.PromptExecuteOperation, stFormat);

      return SystemInstances.Engine.MessageService.Prompt(stText, PromptChoice.YesNo, PromptResult.No) == PromptResult.Yes;
    }

    #endregion


    #region Helpers

    private bool IsApplicationInSecureOnlineMode()
    {
      // Existence is checked before each read, so a missing application or device yields false
      // instead of an error.
      if (!SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, _gdApp))
      {
        return false;
      }

      IMetaObject mosApp = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _gdApp);
      Debug.Assert(mosApp != null);

      IApplicationObject app = mosApp.Object as IApplicationObject;

      if (app == null)
      {
        return false;
      }

      if (!SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, app.DeviceGuid))
      {
        return false;
      }

      IMetaObject mosDevice = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, app.DeviceGuid);
      Debug.Assert(mosDevice != null);

      IDeviceObject device = mosDevice.Object as IDeviceObject;

      if (device == null)
      {
        return false;
      }

      ICommunicationSettings commSettings = device.CommunicationSettings;

      // The typed ICommunicationSettings2 interface takes precedence over the generic function
      // call.
      if (commSettings != null && commSettings is ICommunicationSettings2)
      {
        return ((ICommunicationSettings2)commSettings).SecureOnlineMode;
      }

      const string stFunctionName = "GetSecureOnlineMode";
      // Fallback: if the settings offer a generic function named GetSecureOnlineMode, it is called
      // with an empty Input element, and the text of the result's root element is parsed as an XML
      // boolean, such as "true" or "1".
      if (commSettings != null && commSettings is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable(stFunctionName))
      {
        //- <Input/>
        XmlDocument documentInput = new XmlDocument();
        documentInput.AppendChild(documentInput.CreateElement("Input"));

        XmlDocument documentResult = ((IGenericInterfaceExtensionProvider)commSettings).CallFunction(stFunctionName, documentInput);

        //- <Output>true/false</Output>
        return XmlConvert.ToBoolean(documentResult.DocumentElement.InnerText);
      }

      // If there is no way to query the mode, the device is treated as not secure.
      return false;
    }

    #endregion

    readonly int _nProjectHandle;
    readonly Guid _gdApp;
  }
}
