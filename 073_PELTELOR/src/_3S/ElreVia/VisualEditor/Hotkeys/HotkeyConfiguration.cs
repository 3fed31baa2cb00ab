/*
 * Keeps an ordered list of hotkey inputs, each with a long id, and exposes their text to find and
 * replace. Ids come from an IdCalculationHelper whose range fields are serialized through private
 * properties; Initialize replaces that helper. Inserted inputs are stored as clones, and a clone
 * whose id already resolves to a stored input gets a fresh id. Lookups match an id exactly first,
 * then after masking with the range mask, so search positions that carry bits outside the mask
 * resolve to their hotkey. Search blocks combine each input's key position with the blocks of any
 * standard action that supports find and replace, re-addressed under the hotkey's id.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;
using System;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    ///  Implements the visualization hotkey configuration interfaces <see cref="IHotkeysConfiguration"/>,
    /// <see cref="IFindReplace"/> 
    /// </summary>
    [TypeGuid("{6B108D46-58AF-4e41-A3F4-174D8F160CC4}")]
    [StorageVersion("3.3.1.0")]
    public class HotkeyConfiguration : GenericObject2, IHotkeysConfiguration, IFindReplace
    {
        #region Serialized members
        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("IdMin")]
        private long IdMin { get { return _idHelper.IdMin; } set { _idHelper.IdMin = value; } }

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("IdMax")]
        private long IdMax { get { return _idHelper.IdMax; } set { _idHelper.IdMax = value; } }

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("Id")]
        private long IdNext { get { return _idHelper.IdNext; } set { _idHelper.IdNext = value; } }

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("IdMask")]
        private long RangeMask { get { return _idHelper.RangeMask; } set { _idHelper.RangeMask = value; } }
        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("IdStep")]
        private long IdStep { get { return _idHelper.IdStep; } set { _idHelper.IdStep = value; } }


        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("Inputs")]
        private List<IHotkeyInput> _configuredInputs = new List<IHotkeyInput>();
        #endregion

        #region Private members
        /// <summary>
        /// Lowest start value Initialize accepts for the id range; any smaller start throws
        /// ArgumentException.
        /// </summary>
        private const long MinIdsStart = 16777216L;
        /// <summary>
        /// Keeps the low six bits (0 to 63) of a position, which pick out one text block inside an
        /// action and are preserved when the rest of the position is rewritten to point at a
        /// hotkey; for example 1000 &amp; 63 = 40.
        /// </summary>
        private const long PositionSubIdMask = 63L;

        /// <summary>
        /// Initialize replaces this instance, and deserialization rewrites its fields through the
        /// private properties above; until either happens, the ranges are those set by the helper's
        /// parameterless constructor.
        /// </summary>
        private IdCalculationHelper _idHelper = new IdCalculationHelper();
        /// <summary>
        /// Returned by ActionFactory and not serialized.
        /// </summary>
        private IHotkeyActionFactory _actionFactory = new HotkeyActionFactory();
        #endregion

        #region IHotkeysConfiguration implementation
        /// <summary>
        /// see <see cref="IHotkeysConfiguration.ConfiguredHotkeys"/>
        /// </summary>
        public System.Collections.Generic.ICollection<IHotkeyInput> ConfiguredHotkeys
        {
            // A read-only wrapper over the live list: callers see later changes but can change the
            // list only through the insert and remove methods.
            get { return _configuredInputs.AsReadOnly(); }
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.AddHotkeyInput"/>
        /// </summary>
        public IHotkeyInput AddHotkeyInput(IHotkeyInput hotkey)
        {
            // Appending is an insert at Count, so the same cloning and id rules apply.
            return InsertHotkeyAt(_configuredInputs.Count, hotkey);
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.ActionFactory"/>
        /// </summary>
        public IHotkeyActionFactory ActionFactory
        {
            get { return _actionFactory; }
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.RemoveHotkeyAt"/>
        /// </summary>
        public IHotkeyInput RemoveHotkeyAt(int iIndex)
        {
            // Valid indices run from 0 to Count - 1, so on an empty list every index throws.
            if (iIndex < 0 || iIndex >= _configuredInputs.Count)
            {
                throw new IndexOutOfRangeException(string.Format(
                    PELTELOR.ElreVia.VisualObject.Strings.Hotkey_InvalidIndex_Pattern, iIndex));
            }

            // The element is read before removal so it can be returned to the caller.
            IHotkeyInput ret = _configuredInputs[iIndex];
            _configuredInputs.RemoveAt(iIndex);
            return ret;
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.InsertHotkeyAt"/>
        /// </summary>
        public IHotkeyInput InsertHotkeyAt(int iIndex, IHotkeyInput input)
        {
            // Unlike RemoveHotkeyAt, Count itself is allowed here because inserting at Count
            // appends.
            if (iIndex < 0 || iIndex > _configuredInputs.Count)
            {
                throw new IndexOutOfRangeException(string.Format(
                    PELTELOR.ElreVia.VisualObject.Strings.Hotkey_InvalidIndex_Pattern, iIndex));
            }
            // The index is checked before null, so a bad index combined with a null input reports
            // the index error.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // The cast throws InvalidCastException for any IHotkeyInput that is not a HotkeyInput.
            // What is stored is the result of Clone, so later calls such as SetHotkeyInputId must
            // use the returned object, not the argument.
            HotkeyInput hotkeyInputCopy = (HotkeyInput)((HotkeyInput)input).Clone();
            // GetHotkey also matches after masking, so the new id counts as taken when it equals a
            // stored id exactly or when its masked value equals one.
            if (GetHotkey(hotkeyInputCopy.Id) != null)
            {
                // Only the clone's id changes. If NextId runs out of ids it throws
                // InvalidOperationException and nothing is inserted.
                hotkeyInputCopy.Id = NextId();
            }
            _configuredInputs.Insert(iIndex, hotkeyInputCopy);
            return hotkeyInputCopy;
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.GetHotkey"/>
        /// </summary>
        public IHotkeyInput GetHotkey(long lId)
        {
            // A negative index from GetHotkeyIndex means not found and gives null.
            int idx = GetHotkeyIndex(lId);
            if (idx >= 0)
            {
                return _configuredInputs[idx];
            }
            return null;
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.GetPositionText"/>
        /// </summary>
        public string GetPositionText(long lId)
        {
            // The text numbers hotkeys from 1, so the input at index 0 is shown with 1; an unknown
            // id gets the generic hotkey text.
            int idx = GetHotkeyIndex(lId);
            if (idx >= 0)
            {
                return string.Format(PELTELOR.ElreVia.VisualObject.Strings.VisualSourcePosition_Hotkey_Pattern, idx + 1);
            }
            else
            {
                return PELTELOR.ElreVia.VisualObject.Strings.VisualSourcePosition_Hotkey;
            }
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.GetContentString"/>
        /// </summary>
        public string GetContentString(ref long nPosition, ref int Length, bool bWord)
        {
            // nPosition may be a full search position, which resolves to its hotkey through the
            // masked fallback in GetHotkeyIndex. Length and bWord are neither read nor written
            // here.
            int idx = GetHotkeyIndex(nPosition);
            if (idx < 0)
                return PELTELOR.ElreVia.VisualObject.Strings.VisualSourcePosition_Hotkey;

            VisualSourcePosition srcPosition = new VisualSourcePosition(nPosition);
            // Only positions flagged as action positions look into the action's own blocks; key
            // positions fall through to the numbered text.
            if (srcPosition.IsHotkeyActionPosition)
            {
                IExecuteStandardAction executeStdFunction = _configuredInputs[idx].InputAction as IExecuteStandardAction;
                IFindReplace findReplace = executeStdFunction != null ? executeStdFunction.InputAction as IFindReplace : null;
                if (findReplace != null)
                {
                    SearchableTextBlock[] blocks = findReplace.GetSearchableTextBlocks();
                    foreach (SearchableTextBlock block in blocks)
                    {
                        // Blocks come straight from the action, so only the low six bits of their
                        // second id are compared with those of nPosition; these are the bits
                        // FillSearchableTextBlocks keeps when it re-addresses the same blocks.
                        // Blocks with fewer than two ids are skipped.
                        if (block.PositionIds.Length > 1 && (block.PositionIds[1] & PositionSubIdMask) == (nPosition & PositionSubIdMask))
                        {
                            return block.Text;
                        }
                    }
                }
            }
            // Fallback when no block matches or the action does not support find and replace.
            return string.Format(PELTELOR.ElreVia.VisualObject.Strings.VisualSourcePosition_Hotkey_Pattern, idx + 1);
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.CreateHotkey"/>
        /// </summary>
        public IHotkeyInput CreateHotkey(string stCanonicalKeyName, HotkeyModifiers modifiers, bool bReactToDown,
            IHotkeyAction inputAction, int iOptElementId)
        {
            // The Hotkey constructor validates the key name and throws before an id is taken.
            Hotkey hotKey = new Hotkey(modifiers, bReactToDown, stCanonicalKeyName);
            // An id is taken from the helper even though the input is not added to the list;
            // AddHotkeyInput or InsertHotkeyAt stores a clone that keeps this id unless it is
            // already taken.
            HotkeyInput hotkeyInput = new HotkeyInput(NextId(), hotKey, iOptElementId);
            hotkeyInput.InputAction = inputAction;
            return hotkeyInput;
        }

        /// <summary>
        /// Two passes: an exact match wins over a masked one, and the second pass compares each
        /// stored id with lId &amp; RangeMask. With a mask of 0xFF00 and a stored id of 0x1200,
        /// position 0x1234 fails the first pass and matches in the second because 0x1234 &amp;
        /// 0xFF00 = 0x1200.
        /// </summary>
        private int GetHotkeyIndex(long lId)
        {
            int idx = _configuredInputs.FindIndex(delegate(IHotkeyInput arg)
            {
                return arg.Id == lId;
            });
            if (idx >= 0)
                return idx;

            idx = _configuredInputs.FindIndex(delegate(IHotkeyInput arg)
            {
                return arg.Id == (lId & _idHelper.RangeMask);
            });

            if (idx >= 0)
                return idx;

            return -1;
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.SetHotkeyInputId"/>
        /// </summary>
        public void SetHotkeyInputId(IHotkeyInput input, long lId)
        {
            // The checks run in this order: null, concrete type, id validity, id reuse,
            // membership. The id changes only after all of them pass.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (!(input is HotkeyInput))
            {
                throw new ArgumentException("hotkey");
            }

            // Validity is decided by the current helper, so the accepted ids depend on the last
            // Initialize or deserialization.
            if (!_idHelper.IsValidId(lId))
            {
                throw new ArgumentOutOfRangeException("lId");
            }
            IHotkeyInput existing = GetHotkey(lId);
            // Giving an input the id it already has is allowed, because the existing match is that
            // same object; the comparison is by reference.
            if (existing != null && existing != input)
            {
                throw new System.InvalidOperationException("Cannot reuse a id");
            }
            // Membership is tested by reference, so a different object is rejected even when it is
            // the original that was passed to InsertHotkeyAt and cloned.
            if (_configuredInputs.FindAll(delegate(IHotkeyInput inputParam)
                    {
                        return input == inputParam;
                    }).Count == 0)
            {
                throw new InvalidOperationException("Cannot modify the id of a hotkey input from another IHotkeysConfiguration");
            }
            ((HotkeyInput)input).Id = lId;
        }

        /// <summary>
        /// Turns the helper's IdsExceededException into an InvalidOperationException that carries a
        /// user-facing message.
        /// </summary>
        private long NextId()
        {
            try
            {
                return _idHelper.NextId();
            }
            catch (IdsExceededException)
            {
                throw new System.InvalidOperationException("All hotkey ids have been used up. To be able to add further keys, please copy your hotkey configuration to a new object");
            }
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.RemoveHotkeyInput"/>
        /// </summary>
        public void RemoveHotkeyInput(long lId)
        {
            // Removes every input whose id equals lId exactly, with no masking; an unknown id
            // changes nothing.
            _configuredInputs.RemoveAll(delegate(IHotkeyInput listElem)
            {
                return listElem.Id == lId;
            });
        }


        /// <summary>
        /// see <see cref="IHotkeysConfiguration.Initialize"/>
        /// </summary>
        public void Initialize(long lIdsStart, long lIdRangeMask)
        {
            // A zero mask and a start below MinIdsStart are both rejected before the helper is
            // replaced.
            if (lIdRangeMask == 0)
            {
                throw new ArgumentException("lIdRangeMask");
            }
            if (lIdsStart < MinIdsStart)
            {
                throw new ArgumentException("invalid range for ids given", "lIdsStart");
            }
            // Inputs already in the list keep their ids; they are not checked against the new
            // range.
            _idHelper = new IdCalculationHelper(lIdsStart, lIdRangeMask);
        }

        /// <summary>
        /// see <see cref="IHotkeysConfiguration.IdRangeMask"/>
        /// </summary>
        public long IdRangeMask
        {
            get { return _idHelper.RangeMask; }
        }
        #endregion

        #region GenericObject overrides
        /// <summary>
        /// see <see cref="GenericObject2.GetGenericCollectionSerializationMode"/>
        /// </summary>
        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
        {
            // The hotkey inputs are serialized in legacy mode when legacy serialization is forced
            // or when saving for a version below 3.5.1.0.
            if (IsCompatibilitySerializationMember(valueName))
            {
                // Every other member, and an unforced save with null version info, falls through
                // to the base class decision.
                if (forceLegacy || IsCompatibilitySerializationVersion(info))
                {
                    return GenericCollectionSerializationMode.Legacy;
                }
            }
            return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
        }

        private bool IsCompatibilitySerializationMember(string valueName)
        {
            return valueName == "Inputs";
        }

        private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
        {
            // Null version info never counts as a compatibility version.
            return info != null && (info.GetTargetVersion(this) < new Version(3, 5, 1, 0));
        }
        #endregion
        #region IFindReplace implementation
        /// <summary>
        /// Each input adds one key block, which holds a single position flagged as a key position
        /// at offset 0. It is followed by every two-id block from a standard action that supports
        /// find and replace.
        /// </summary>
        private void FillSearchableTextBlocks(List<SearchableTextBlock> lst)
        {
            System.Diagnostics.Debug.Assert(lst != null);

            foreach (IHotkeyInput input in _configuredInputs)
            {
                SearchableTextBlock block = new SearchableTextBlock();
                VisualSourcePosition srcPos = GetSourcePosition(input);
                srcPos.IsHotkeyKeyPosition = true;
                block.PositionIds = new long[] { srcPos.Position };
                block.PositionOffsets = new int[] { 0 };
                lst.Add(block);

                IExecuteStandardAction executeStdAction = input.InputAction as IExecuteStandardAction;
                if (executeStdAction != null)
                {
                    IFindReplace subFindReplace = executeStdAction.InputAction as IFindReplace;
                    if (subFindReplace != null)
                    {
                        SearchableTextBlock[] oldBlocks = subFindReplace.GetSearchableTextBlocks();
                        foreach (SearchableTextBlock oldBlock in oldBlocks)
                        {
                            // The second id is the one rewritten below, so blocks without one are
                            // skipped.
                            if (oldBlock.PositionIds.Length < 2)
                            {
                                continue;
                            }
                            // A new position value is built for each block, so setting the action
                            // flag does not touch the key block's position.
                            VisualSourcePosition oldBlockSrcPos = GetSourcePosition(input);
                            oldBlockSrcPos.IsHotkeyActionPosition = true;

                            // The block's sub-id bits are ORed onto the hotkey's action position.
                            // For an old id of 1000 the sub-id is 40, so the new second id is the
                            // action position | 40. GetContentString and Replace use this to find
                            // the block again.
                            long lSubIdMask = oldBlock.PositionIds[1] & PositionSubIdMask;
                            oldBlock.PositionIds[1] = oldBlockSrcPos.Position | lSubIdMask;

                            lst.Add(oldBlock);
                        }
                    }
                }
            }
        }

        private VisualSourcePosition GetSourcePosition(IHotkeyInput hk)
        {
            System.Diagnostics.Debug.Assert(hk != null);

            // The position is derived only from the input's id; callers set the key or action flag
            // on the returned value.
            VisualSourcePosition retPos = new VisualSourcePosition(hk.Id);
            return retPos;
        }

        /// <summary>
        /// see <see cref="IFindReplace.GetSearchableTextBlocks"/>
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            // A new list is built on every call, so the result reflects the current inputs.
            List<SearchableTextBlock> retList = new List<SearchableTextBlock>();
            FillSearchableTextBlocks(retList);
            return retList.ToArray();
        }

        /// <summary>
        /// see <see cref="IFindReplace.Replace"/>
        /// </summary>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            VisualSourcePosition srcPos = new VisualSourcePosition(nPosition);
            // Only action positions are forwarded; key positions and unresolved ids are ignored
            // without error.
            if (srcPos.IsHotkeyActionPosition)
            {

                // The hotkey is found by the masked position, but the unmasked nPosition is passed
                // to the nested action, so it receives the position in its re-addressed form.
                IHotkeyInput hk = GetHotkey(nPosition & _idHelper.RangeMask);
                if (hk != null)
                {
                    IExecuteStandardAction executeStdFunction = hk.InputAction as IExecuteStandardAction;
                    IFindReplace findReplace = executeStdFunction != null ? executeStdFunction.InputAction as IFindReplace : null;
                    if (findReplace != null)
                    {
                        findReplace.Replace(nPosition, nLength, stReplacement);
                    }
                }
            }
        }
        #endregion IFindReplace implementation
    }
}
