/*
 * Links a recipe variable to a live watch in the application named by the online access object,
 * and adds watches for its lower and upper bounds. The watch is created suspended.
 * ResumeMonitoring and SuspendMonitoring count nested requests so several users can share one
 * watch. If the name does not resolve, resolves to a constant, or resolution throws, OnlineVarRef
 * stays null and both monitoring calls do nothing. Dispose releases the variable's watch and the
 * bound watches, once.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.RecipeManObject
{
  public class RecipeOnlineVariable : IRecipeOnlineVariable, IDisposable
  {
    #region C'tors

    public RecipeOnlineVariable(IRecipeVariable3 var, RecipeDefinitionOnlineAccess onlineAccess)
    {
      Debug.Assert(var != null, "var != null");
      Debug.Assert(onlineAccess != null, "onlineAccess != null");

      _variable = var;
      _onlineAccess = onlineAccess;

      // The variable's own watch is set up before the bound variables; both use the application
      // Guid from onlineAccess.
      TryToCreateWatch(var);

      _minMaxVariables = new MinMaxOnlineVariables(_variable.Boundaries, _onlineAccess.ApplicationGuid);
    }
    
    private void TryToCreateWatch(IRecipeVariable3 var)
    {
      // Any exception leaves OnlineVarRef null and is not recorded, unlike the bound variables,
      // which keep the message.
      try
      {
        IVarRef varRef;
        // A manager that implements ILanguageModelManager9 is queried through its three-argument
        // overload with true; any other manager gets the basic overload.
        ILanguageModelManager9 langModMgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;

        if (langModMgr9 != null)
        {
          varRef = langModMgr9.GetVarReference(_onlineAccess.ApplicationGuid, _variable.VariableName, true);
        }
        else
        {
          varRef = SystemInstances.LanguageModelMgr.GetVarReference(_onlineAccess.ApplicationGuid, _variable.VariableName);
        }

        // Unresolved names and constants get no watch, so OnlineVarRef is null for them.
        if (!varRef.GetFlag(VarRefFlag.NotResolved) && varRef.ConstantValue == null)
        {
          _onlineVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
          _onlineVarRef.SuspendMonitoring();
        }
      }
      catch
      {}
    }

    #endregion


    #region Internals

    internal MinMaxOnlineVariables MinMaxVariables
    {
      get
      {
        return _minMaxVariables;
      }
    }

    public IOnlineVarRef OnlineVarRef
    {
      get
      {
        return _onlineVarRef;
      }
    }

    public IRecipeVariable3 RecipeVariable
    {
      get
      {
        return _variable;
      }
    }

    /// <summary>
    /// Only the transition to a count of 1 resumes the watch. For example, two resumes and one
    /// suspend leave the count at 1 with monitoring still on.
    /// </summary>
    public void ResumeMonitoring()
    {
      if (_onlineVarRef == null)
      {
        return;
      }

      ++_iRefCount;

      if (_iRefCount == 1)
      {
        _onlineVarRef.ResumeMonitoring();
      }
    }

    /// <summary>
    /// The watch is suspended whenever the count reaches zero or drops below it.
    /// </summary>
    public void SuspendMonitoring()
    {
      if (_onlineVarRef == null)
      {
        return;
      }

      --_iRefCount;

      if (_iRefCount <= 0)
      {
        _onlineVarRef.SuspendMonitoring();
      }
    }



    #endregion


    #region IDisposable

    /// <summary>
    /// _bDisposed makes repeated calls harmless; the bound variables are disposed even when the
    /// variable had no watch.
    /// </summary>
    public void Dispose()
    {
      if (!_bDisposed)
      {
        ////- Dispose behaviour is mixed up with Release;
        ////  in practice, OnlineVarRef will be disposed before referencing collection is finally released!
        try
        {
          if (_onlineVarRef != null)
          {
            _onlineVarRef.Release();
          }
        }
        catch(ObjectDisposedException)
        {}
        
        _minMaxVariables.Dispose();

        _bDisposed = true;
      }
    }

    #endregion


    #region Constants

    private const string ErrorText = "???";

    #endregion


    IOnlineVarRef _onlineVarRef;
    RecipeDefinitionOnlineAccess _onlineAccess;
    IRecipeVariable3 _variable;

    int _iRefCount;
    MinMaxOnlineVariables _minMaxVariables;

    bool _bDisposed;
  }
}
