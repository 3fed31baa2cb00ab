/*
 * Wraps one optional boundary expression and resolves it against an application. The result is a
 * cached constant, a suspended online watch, or a stored error message. A null or empty expression
 * marks the instance as not configured and leaves every other field at its default. State checks
 * the fields in a fixed order: empty, then constant, then error, then the watch. Monitoring starts
 * suspended, so a caller must resume it before the watch delivers live values, and Dispose
 * releases the watch when one was created.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.RecipeManObject
{
  internal class MinMaxOnlineVariable : IDisposable
  {
    #region C'tors

    public MinMaxOnlineVariable(string stOptExpression, Guid gdApplication)
    {
      // Null and empty both mean "no bound": the expression stays null and TypeClass keeps its
      // default value.
      if (string.IsNullOrEmpty(stOptExpression))
      {
        _bEmpty = true;
        return;
      }

      _stExpression = stOptExpression;

      TryToCreateWatch(stOptExpression, gdApplication);
    }
    
    private void TryToCreateWatch(string stOptExpression, Guid gdApplication)
    {
      Debug.Assert(!string.IsNullOrEmpty(stOptExpression));

      try
      {
        IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(gdApplication, stOptExpression);

        Debug.Assert(varRef != null);

        // An unresolved reference, or one without a type, is recorded as TypeClass.Error, but the
        // constant or watch step below still runs.
        if (!varRef.GetFlag(VarRefFlag.NotResolved) && varRef.WatchExpression.Type != null)
        {
          _tc = varRef.WatchExpression.Type.Class;
        }
        else
        {
          _tc = TypeClass.Error;
        }

        // A constant expression needs no online watch: its value is cached, Value returns it
        // directly and State reports Okay.
        if (varRef.ConstantValue != null)
        {
          _constantValue = varRef.ConstantValue;
        }
        else
        {
          _onlineVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
          // New watches are suspended at once; they only run between ResumeMonitoring and
          // SuspendMonitoring calls.
          _onlineVarRef.SuspendMonitoring();
        }
      }
      catch (Exception ex)
      {
        // A failure while resolving or creating the watch is stored as a message instead of
        // thrown, so construction always completes; State then reports OnlineError.
        _stErrorMsg = ex.Message;
      }
    }

    #endregion


    #region Internals

    public bool Configured
    {
      get{return !_bEmpty;}
    }

    /// <summary>
    /// Returns null when not configured or when no error was stored; otherwise it fills stPattern
    /// with the expression as {0} and the error message as {1}.
    /// </summary>
    public string CheckForFatalError(string stPattern)
    {
      Debug.Assert(stPattern != null, "stPattern != null");

      if (!Configured)
      {
        return null;
      }

      if (_stErrorMsg != null)
      {
        return string.Format(stPattern, _stExpression, _stErrorMsg);
      }

      return null;
    }

    public string Expression
    {
      get{return _stExpression;}
    }

    public TypeClass TypeClass
    {
      get{return _tc;}
    }

    public string ErrorMessage
    {
      get{return _stErrorMsg;}
    }

    /// <summary>
    /// The order matters: a constant wins over an error, and an error wins over the watch, so the
    /// watch is read only when neither a constant nor an error is present.
    /// </summary>
    public VarRefState State
    {
      get
      {
        if (_bEmpty)
        {
          return VarRefState.Disabled;
        }

        if (_constantValue != null)
        {
          return VarRefState.Okay;
        }

        if (_stErrorMsg != null)
        {
          return VarRefState.OnlineError;
        }

        Debug.Assert(_onlineVarRef != null, "_onlineVarRef != null");
        return _onlineVarRef.State;
      }
    }

    /// <summary>
    /// Throws when not configured; for a constant it returns the cached object, otherwise the
    /// watch's current value.
    /// </summary>
    public object Value
    {
      get
      {
        if (_bEmpty)
        {
          throw new InvalidOperationException("Calling MinMaxOnlineVariable.Value is only allowed if it is Configured");
        }

        if (_constantValue != null)
        {
          return _constantValue;
        }

        Debug.Assert(_onlineVarRef != null, "_onlineVarRef != null");
        return _onlineVarRef.Value;
      }
    }

    public void ResumeMonitoring()
    {
      if (_onlineVarRef != null)
      {
        _onlineVarRef.ResumeMonitoring();
      }
    }

    public void SuspendMonitoring()
    {
      if (_onlineVarRef != null)
      {
        _onlineVarRef.SuspendMonitoring();
      }
    }

    #endregion


    #region IDisposable

    /// <summary>
    /// Releases the watch rather than disposing it, and swallows an ObjectDisposedException from a
    /// watch that is already torn down.
    /// </summary>
    public void Dispose()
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
    }

    #endregion

    IOnlineVarRef _onlineVarRef;

    bool _bEmpty;

    object _constantValue;
    string _stErrorMsg;
    string _stExpression;
    TypeClass _tc;
  }
}
