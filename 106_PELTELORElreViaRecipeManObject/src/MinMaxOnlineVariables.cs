/*
 * Builds a lower and an upper bound variable from optional recipe boundaries and forwards
 * monitoring and disposal to both. A null boundaries object yields two unconfigured variables, so
 * neither property returns null.
 */
using System;


namespace PELTELOR.ElreVia.RecipeManObject
{
  internal class MinMaxOnlineVariables : IDisposable
  {
    #region C'tors

    public MinMaxOnlineVariables(IRecipeVariableBoundaries optBoundaries, Guid gdApplication)
    {
      // With null optBoundaries both expressions become null, which makes each variable
      // unconfigured instead of skipping its creation.
      string stMin = optBoundaries == null ? null : optBoundaries.LowerBound;
      _minVar = new MinMaxOnlineVariable(stMin, gdApplication);

      string stMax = optBoundaries == null ? null : optBoundaries.UpperBound;
      _maxVar = new MinMaxOnlineVariable(stMax, gdApplication);
    }

    #endregion


    #region Internals

    /// <summary>
    /// Only configured bounds are forwarded, because an unconfigured one never has a watch to
    /// resume.
    /// </summary>
    public void ResumeMonitoring()
    {
      if (_minVar.Configured)
      {
        _minVar.ResumeMonitoring();
      }

      if (_maxVar.Configured)
      {
        _maxVar.ResumeMonitoring();
      }
    }

    public void SuspendMonitoring()
    {
      if (_minVar.Configured)
      {
        _minVar.SuspendMonitoring();
      }

      if (_maxVar.Configured)
      {
        _maxVar.SuspendMonitoring();
      }
    }

    public MinMaxOnlineVariable MinOnlineVar
    {
      get
      {
        return _minVar;
      }
    }

    public MinMaxOnlineVariable MaxOnlineVar
    {
      get
      {
        return _maxVar;
      }
    }

    #endregion


    #region IDisposable

    /// <summary>
    /// Disposes the lower bound first, then the upper bound.
    /// </summary>
    public void Dispose()
    {
      _minVar.Dispose();
      _maxVar.Dispose();
    }

    #endregion

    MinMaxOnlineVariable _minVar;
    MinMaxOnlineVariable _maxVar;
  }
}
