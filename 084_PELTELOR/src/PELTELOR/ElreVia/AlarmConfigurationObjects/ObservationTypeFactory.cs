/*
 * Offers one new prototype of each of the seven observation types as this factory's supported
 * instances.
 */
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  [TypeGuid("{BD753D0C-3C05-4556-B207-52F8328ABD82}")]
  internal sealed class ObservationTypeFactory : IObservationTypeFactory
  {
    #region IObservationTypeFactory Members

    // IObservationTypeFactory
    public IObservationType[] SupportedInstances
    {
      get
      {
        // Every read builds new objects in this fixed order, so two reads never return the same
        // instances.
        return new IObservationType[]
        {
          new DigitalObservation(),
          new UpperLimitObservation(),
          new LowerLimitObservation(),
          new OutOfAreaObservation(),
          new ForbiddenAreaObservation(),
          new ChangeObservation(),
          new EventObservation()
        };
      }
    }

    #endregion
  }
}
