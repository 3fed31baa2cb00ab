using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Abstract base class for all item processors.
    /// </summary>
    internal abstract class AbstractItemProcessor : IItemProcessor
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected AbstractItemProcessor()
        { }
        #endregion

        #region Abstract Operations
        /// <inheritdoc/>
        public abstract void Process(INWLItem inwlItem);
        #endregion

        #region IItemProcessor implementation
        /// <inheritdoc/>
        public virtual bool Finished
        {
            // By default a processor never reports itself finished.
            get
            {
                // Be standard in checking item.
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Allows for searching an item with a certain Id. Stops after that item has been found.
    /// </summary>
    internal class NWLItemFinder : AbstractItemProcessor
    {
        /// <summary>
        /// The id of the item to search.
        /// </summary>
        private long _id;

        /// <summary>
        /// The found item.
        /// </summary>
        private INWLItem _nwlitem;

        /// <summary>
        /// Flag to specify if the item has been found.
        /// </summary>
        private bool _bFinished;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="id">The id of the item to search.</param>
        public NWLItemFinder(long id)
        {
            _nwlitem = null;
            _id = id;
            _bFinished = false;
        }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            // Only the first item with the id is kept, and later items with the same id are
            // ignored.
            if (inwlItem != null &&
                inwlItem.Id == _id &&
                _nwlitem == null)
            {
                _nwlitem = inwlItem;
                // Once set, Finished stays true for the lifetime of this finder.
                _bFinished = true;
            }
        }

        /// <inheritdoc/>
        public override bool Finished
        {
            get
            {
                return _bFinished;
            }
        }

        /// <summary>
        /// Gets the found item.
        /// </summary>
        public INWLItem Item
        {
            get
            {
                return _nwlitem;
            }
        }
    }

    /// <summary>
    /// Id setter for all NWLItems
    /// </summary>
    internal class NWLItemIdSetter : AbstractItemProcessor
    {
        /// <summary>
        /// The UniqueIdGenerator to use.
        /// </summary>
        private IUniqueIdGenerator _idGenerator;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="idGenerator">The UniqueIdGenerator to use.</param>
        public NWLItemIdSetter(IUniqueIdGenerator idGenerator)
        {
            _idGenerator = idGenerator;
        }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // Every item gets a fresh id, replacing any existing one, duplicates and valid ids
                // alike.
                inwlItem.Id = _idGenerator.GetNext(true);
            }
        }
    }

    /// <summary>
    /// Id clearer for all NWLItems
    /// </summary>
    internal class NWLItemIdClearer : AbstractItemProcessor
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NWLItemIdClearer()
        { }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // -1 is the value the other processors treat as no id.
                inwlItem.Id = -1L;
            }
        }
    }


    /// <summary>
    /// Add Ids.
    /// </summary>
    internal class NWLItemIdAdder : AbstractItemProcessor
    {
        /// <summary>
        /// The IUniqueIdGenerator to use.
        /// </summary>
        private IUniqueIdGenerator _idGenerator;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="idGenerator">The IUniqueIdGenerator to use</param>
        public NWLItemIdAdder(IUniqueIdGenerator idGenerator)
        {
            _idGenerator = idGenerator;
        }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // Only items without an id get one. Existing ids are kept, even duplicates.
                if (inwlItem.Id == -1L)
                {
                    inwlItem.Id = _idGenerator.GetNext(true);
                }
            }
        }
    }

    /// <summary>
    /// Id generator initializer.
    /// </summary>
    internal class NWLItemIdGeneratorInitalizer : AbstractItemProcessor
    {
        /// <summary>
        /// The IUniqueIdGenerator to use.
        /// </summary>
        private IUniqueIdGenerator _idGenerator;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="idGenerator">The IUniqueIdGenerator to use.</param>
        public NWLItemIdGeneratorInitalizer(IUniqueIdGenerator idGenerator)
        {
            _idGenerator = idGenerator;
        }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // Existing ids are passed to the generator through Use. -1 marks no id and is
                // skipped.
                if (inwlItem.Id != -1L)
                {
                    _idGenerator.Use(inwlItem.Id);
                }
            }
        }
    }

    /// <summary>
    /// Verifier for resolving Id collisions.
    /// </summary>
    internal class NWLItemIdVerifier : AbstractItemProcessor
    {
        /// <summary>
        /// Kees all already processed Ids.
        /// </summary>
        private LList<long> _IDs;

        /// <summary>
        /// Flag to specify if an Id repair step was performed.
        /// </summary>
        private bool _bCorrupted;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NWLItemIdVerifier()
        {
            _IDs = new LList<long>();
            _bCorrupted = false;
        }

        /// <summary>
        /// Gets the flag to specify if an Id repair step was performed.
        /// </summary>
        public bool Corrupted
        {
            get
            {
                return _bCorrupted;
            }
        }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // Reset found duplicate Ids.
                if (_IDs.Contains(inwlItem.Id))
                {
                    // Corrupted!
                    inwlItem.Id = -1L;
                    // The first item with an id keeps it, and each later one is reset to -1. -1
                    // itself is recorded as well, so after one item without an id, every further
                    // one also counts as a duplicate and sets Corrupted. Reset items can get new
                    // ids through NWLItemIdAdder, which only touches -1.
                    _bCorrupted = true;
                }
                else
                {
                    // Add Id.
                    _IDs.Add(inwlItem.Id);
                }
            }
        }
    }

    /// <summary>
    /// Text collector for all NWLItems.
    /// </summary>
    internal class NWLTextItemCollector : AbstractItemProcessor
    {
        /// <summary>
        /// Blocks keep the order in which items were processed.
        /// </summary>
        LList<SearchableTextBlock> _textBlocks = new LList<SearchableTextBlock>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NWLTextItemCollector()
        { }

        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem != null)
            {
                // Items are tested as operand, network, box, then IL line. An item matching none
                // of these adds no block.
                IOperand iOperand = inwlItem as IOperand;

                // Process operand.
                if (iOperand != null)
                {
                    // Process operand comment
                    if (OptionsHelper.ShowOperandComment)
                    {
                        SearchableTextBlock textBlock = new SearchableTextBlock();
                        // Each block has one position id, made by combining the item id with the
                        // part of the item. The text starts at offset 0 in that part.
                        textBlock.PositionIds = new long[]
                            {
                                NWLElementPosition.Combine(inwlItem.Id, 
                                (long)OperandPosition.opp_comment)
                            };
                        textBlock.PositionOffsets = new int[]
                            {
                                0
                            };
                        // The comment block is added whenever the option is on, even for a null
                        // comment. The expression below is skipped when null.
                        textBlock.Text = iOperand.Comment;
                        _textBlocks.Add(textBlock);
                    }

                    // Process operand text.
                    if (iOperand.OperandExpr != null)
                    {
                        SearchableTextBlock textBlock = new SearchableTextBlock();
                        textBlock.PositionIds = new long[]
                            {
                                NWLElementPosition.Combine(inwlItem.Id, 
                                (long)OperandPosition.opp_text)
                            };

                        textBlock.PositionOffsets = new int[]
                            {
                                0
                            };
                        textBlock.Text = iOperand.OperandExpr;
                        _textBlocks.Add(textBlock);
                    }
                }
                else
                {
                    INetwork iNetwork = inwlItem as INetwork;

                    // Process network.
                    if (iNetwork != null)
                    {
                        // Process network title.
                        if (OptionsHelper.ShowNetworkTitle)
                        {
                            SearchableTextBlock textBlock = new SearchableTextBlock();
                            textBlock.PositionIds = new long[]
                                {
                                    NWLElementPosition.Combine(inwlItem.Id, 
                                    (long)NetworkPosition.network_title)
                                };
                            textBlock.PositionOffsets = new int[]
                                {
                                    0
                                };
                            textBlock.Text = iNetwork.Title;
                            _textBlocks.Add(textBlock);
                        }

                        // Process network comment.
                        if (OptionsHelper.ShowNetworkComment)
                        {
                            SearchableTextBlock textBlock = new SearchableTextBlock();
                            textBlock.PositionIds = new long[]
                                {
                                    NWLElementPosition.Combine(inwlItem.Id, 
                                    (long)NetworkPosition.network_comment)
                                };
                            textBlock.PositionOffsets = new int[]
                                {
                                    0
                                };
                            textBlock.Text = iNetwork.Comment;
                            _textBlocks.Add(textBlock);
                        }

                        // Process network label.
                        {
                            // The label is always collected, unlike the title and comment, which
                            // follow the options.
                            SearchableTextBlock textBlock = new SearchableTextBlock();
                            textBlock.PositionIds = new long[]
                                {
                                    NWLElementPosition.Combine(inwlItem.Id, 
                                    (long)NetworkPosition.network_label)
                                };
                            textBlock.PositionOffsets = new int[]
                                {
                                    0
                                };
                            textBlock.Text = iNetwork.Label;
                            _textBlocks.Add(textBlock);
                        }
                    }
                    else
                    {
                        IBoxTreeBox iTreeBox = inwlItem as IBoxTreeBox;

                        // Process box.
                        if (iTreeBox != null)
                        {
                            // Process box type.
                            {
                                SearchableTextBlock textBlock = new SearchableTextBlock();
                                textBlock.PositionIds = new long[]
                                    {
                                        NWLElementPosition.Combine(inwlItem.Id, 
                                        (long)BoxPosition.box_type)
                                    };
                                textBlock.PositionOffsets = new int[]
                                    {
                                        0
                                    };
                                textBlock.Text = iTreeBox.BoxType;
                                _textBlocks.Add(textBlock);
                            }
                        }
                        else
                        {
                            IILStatement iIL = inwlItem as IILStatement;

                            // Process IL line.
                            if (iIL != null)
                            {
                                // Process operator.
                                {
                                    SearchableTextBlock textBlock = new SearchableTextBlock();
                                    textBlock.PositionIds = new long[]
                                        {
                                            NWLElementPosition.Combine(inwlItem.Id,
                                            (long)ILPosition.il_text)
                                        };
                                    textBlock.PositionOffsets = new int[]
                                        {
                                            0
                                        };
                                    // Only the operator text of an IL line is collected here.
                                    textBlock.Text = iIL.Operator;
                                    _textBlocks.Add(textBlock);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns collected result.
        /// </summary>
        public SearchableTextBlock[] Result
        {
            get
            {
                return _textBlocks.ToArray();
            }
        }
    }
    /// <summary>
    /// Sets the call type of boxes whose type denotes an operator.
    /// </summary>
    internal class NWLItemBoxRepair : AbstractItemProcessor
    {
        /// <inheritdoc/>
        public override void Process(INWLItem inwlItem)
        {
            if (inwlItem is IBoxTreeBox)
            {
                IBoxTreeBox box = inwlItem as IBoxTreeBox;
                Operator op = Common.GetOperator(box.BoxType);
                // default(Operator) means the box type names no operator, and such boxes are left
                // unchanged.
                if (op != default(Operator))
                {
                    // The call type follows the operator named by the box type, and the instance
                    // expression is cleared together with it.
                    box.CallType = op;
                    box.Instance.OperandExpr = null;
                }

            }
        }
    }
}
