/*
 * Exposes the per-instance sequence step data (a step comment and an X/Y cell position) that is
 * stored in a module data dictionary, and turns that data into searchable text. The factory
 * creates the backing dictionary element and wraps it in MSEInstanceData, passing on whether
 * writes are allowed. For search, it walks from a root module instance through its statically
 * owned child modules and emits one text block per instance that carries this data, tagged with
 * its packed cell position. Diffs produced here never request a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	public class MSEInstanceDataFactory : IModuleInstanceDataFactory2
	{
        public string DataId
        {
			get { return m_sDataID; }
		}

		public IModuleDataElem CreateElem(IModuleDataElemFactory def)
        {
			return def.CreateDict();
		}

		public IInstanceData Create(IModuleDataElemFactory def, IModuleDataElem e, bool bIsToModify)
        {
			return new MSEInstanceData(def, e as IModuleDataDictW, bIsToModify);
		}
        public static string m_sDataID = "MSEData";
        
        /// <summary>
        /// Non-root instances get an empty array; either way the result holds a single entry keyed
        /// by ModuleStepEditorFactory.TheGuid.
        /// </summary>
        public IDictionary<Guid, SearchableTextBlock[]> GetSearchableTextBlocks(IInstanceData data, IModuleInstanceObject mio)
        {
            var tbs = new Dictionary<Guid, SearchableTextBlock[]>();
            if (MSEH.IsRoot(mio))
            {
                var lstTexts = new List<SearchableTextBlock>();
                // Breadth-first worklist seeded with the root; the loop re-reads Count, so
                // instances appended inside the loop are visited in the same pass.
                var moIOs = new List<IModuleInstanceObject>(Fun.Tuple(mio));
                for (int j = 0; j < moIOs.Count; j++)
                {
                    var mioCurrent = moIOs[j];
                    var mseData = mioCurrent.GetInstanceData(ModuleStepExtension.SPrefix, DataId) as IMSEInstanceData;
                    // Instances without this data are skipped, and their children are not queued.
                    if (mseData != null)
                    {
                        SearchableTextBlock txtBlk = new SearchableTextBlock();
                        StringBuilder sb = new StringBuilder();
                        txtBlk.PositionIds = new long[1];
                        txtBlk.PositionOffsets = new int[1];
                        // Packs the low 12 bits of X above the low 12 bits of Y, e.g. X=3, Y=5
                        // gives (3<<12)+5 = 12293; coordinates of 4096 or more lose their upper
                        // bits.
                        UInt32 uPos = Convert.ToUInt32((((mseData.XCellPosition & 0xFFF) << 12) + (mseData.YCellPosition & 0xFFF)));
                        // The builder is still empty here, so the offset is 0 and the comment text
                        // starts right at the position.
                        txtBlk.PositionOffsets[0] = sb.ToString().Length;
                        txtBlk.PositionIds[0] = uPos;
                        sb.AppendLine(mseData.SequenceStepComment != null ? mseData.SequenceStepComment : String.Empty);
                        txtBlk.Text = sb.ToString();
                        lstTexts.Add(txtBlk);
                        // Queues only targets owned statically through a slot, resolved by
                        // instance GUID within the current instance's project.
                        foreach (ISlotInstance slot in mioCurrent.Slots)
                            foreach (IModuleConnection mc in slot.Modules)
                                if (mc.Target != null && mc.Ownership == ESlotOwnership.Static)
                                    moIOs.Add(OH.Resolve<IModuleInstanceObject>(mioCurrent.MetaObject.ProjectHandle, mc.Target.InstanceGuid));
                    }
                }

                tbs[ModuleStepEditorFactory.TheGuid] = lstTexts.ToArray();
                return tbs;
            }
            tbs[ModuleStepEditorFactory.TheGuid] = new SearchableTextBlock[] { };
            return tbs;
        }
    }

	/// <summary>
	/// Read/write view over one data dictionary: missing keys read as defaults, and every setter
	/// throws unless the instance was created for modification.
	/// </summary>
	public class MSEInstanceData : IMSEInstanceData
	{
        public MSEInstanceData(IModuleDataElemFactory def, IModuleDataDictW e, bool toModify)
        {
			m_Def = def;
			m_Dict = e;
			m_bToModify = toModify;
        }
        private IModuleDataElemFactory m_Def;
		private IModuleDataDictW m_Dict;
		private bool m_bToModify;

        public string SequenceStepComment
        {
            get
            {
                // An absent key yields an empty string rather than null.
                IModuleDataItem t = m_Dict.Get("StepComment") as IModuleDataItem;

                if (t == null)
                    return "";
                return (string)t.Value;
            }
            set
            {
                // Throws InvalidOperationException on a read-only instance before anything is
                // written.
                AssertIsToModify();
                m_Dict.Set("StepComment", m_Def.CreateItem(value));
            }
        }

        /// <summary>
        /// Always returns a diff that reports no needed change.
        /// </summary>
        public IInstanceDataDiff Diff(ICompileInfo ci, IModule md)
        {
            return new MSEInstanceDataDiff();
        }

        private void AssertIsToModify()
        {
            if (!m_bToModify)
                throw new InvalidOperationException("Object is read-only");
        }
        #region IMSEInstanceData Members

        public int XCellPosition
        {
            get 
            {
                IModuleDataItem t = m_Dict.Get("StepCellPositionX") as IModuleDataItem;

                if (t == null)
                    return 0;
                // The stored value is unboxed directly, so it must have been written as an int; a
                // missing key reads as 0.
                return (int)t.Value;
            }
            set 
            {
                AssertIsToModify();
                m_Dict.Set("StepCellPositionX", m_Def.CreateItem(value));
            }
        }

        public int YCellPosition
        {
            get 
            {
                IModuleDataItem t = m_Dict.Get("StepCellPositionY") as IModuleDataItem;

                if (t == null)
                    return 0;
                return (int)t.Value;
            }
            set 
            {
                AssertIsToModify();
                m_Dict.Set("StepCellPositionY", m_Def.CreateItem(value));
            }
        }

        #endregion
    }

	/// <summary>
	/// Diff with nothing to apply: NeedsChange is false, the warning text is empty and Apply
	/// returns no undo action.
	/// </summary>
	public class MSEInstanceDataDiff : IInstanceDataDiff
	{
        public bool NeedsChange
        {
			get 
            { 
                return false;
            }
        }

        public string GetDataLossWarning()
        {
			return "";
		}

        public IUndoableAction Apply(IModuleInstance mi)
        {
            return null;
        }
    }
}
