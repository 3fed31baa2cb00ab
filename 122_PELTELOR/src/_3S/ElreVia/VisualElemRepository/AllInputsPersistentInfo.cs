/*
 * Wraps an array of VisualElementInputInformation objects for storage, which sees them only
 * through InputsToStore as an array of VisualElementInputPersistentInfo. Saving reads each input's
 * ForPersistency value. Loading builds a new VisualElementInputInformation for each stored entry,
 * assigns its ForPersistency and keeps the order. AllInputs hands out the live array.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.VisualElemRepository
{
   [StorageVersion("3.3.0.0")]
   [Core.Components.TypeGuid("{7C3E2D02-D7BD-4F38-820F-7200C3ABE0A6}")]
   class AllInputsPersistentInfo: GenericObject2
   {
      #region ctor
      /// <summary>
      /// Leaves _inputs null; the InputsToStore setter fills it when stored data is read.
      /// </summary>
      public AllInputsPersistentInfo()
      {
      }
      public AllInputsPersistentInfo(VisualElementInputInformation[] inputsToSave)
      {
         if(inputsToSave == null)
            throw new ArgumentNullException("inputsToSave");
         _inputs = inputsToSave;
      }
      #endregion ctor

      #region AllInputs
      VisualElementInputInformation[] _inputs;
      [DefaultSerialization("Inputs"), StorageVersion("3.3.0.0")]
      VisualElementInputPersistentInfo[] InputsToStore
      {
         get
         {
            // The stored index matches the input index: three inputs give a three-entry array in
            // the same order.
            ArrayList ary = new ArrayList(_inputs.Length);
            foreach (
               VisualElementInputInformation vi in _inputs)
            {
               ary.Add(vi.ForPersistency);
            }
            VisualElementInputPersistentInfo[] vips = new VisualElementInputPersistentInfo[ary.Count];
            ary.CopyTo(vips);
            return vips;
         }
         set
         {
            ArrayList ary = new ArrayList(value.Length);
            VisualElementInputInformation vi;
            foreach (
               VisualElementInputPersistentInfo vip in value)
            {
               vi = new VisualElementInputInformation();
               vi.ForPersistency = vip;
               ary.Add(vi);
            }
            _inputs = new VisualElementInputInformation[ary.Count];
            ary.CopyTo(_inputs);
         }
      }
      public VisualElementInputInformation[] AllInputs
      {
         get
         {
            return _inputs;
         }
      }
      #endregion AllInputs
   }
}
