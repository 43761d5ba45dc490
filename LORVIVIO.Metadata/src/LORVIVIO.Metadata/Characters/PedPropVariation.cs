/*
 * Wraps one prop variation's structure tunable as an editable model with undoable flag, stickyness
 * and expression properties. The constructor finds child tunables by name, copies their values
 * into properties, then subscribes handlers so later property changes write straight back into
 * those tunables. Flags can be set bit by bit or whole, and expressions are changed one index at a
 * time through a replacement array. The setters raise events only when the value actually changes,
 * and those events drive the write-back. Texture variations are built once from the structure
 * children of the "texData" array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Characters
{
    public class PedPropVariation : HierarchicalModelBase, IVariation, IPropVariation, IStickynessVariation, IFlagVariation<UInt16>, IFlagVariation, IUserExpressionVariation<Single>, IHasTextureVariations
    {
        #region Fields
        /// <summary>
        /// Supplies both the names and the count for the second flag set; its first entry is
        /// skipped by NewFlagCount and ComponentFlagName.
        /// </summary>
        private Parser.Enumeration _componentFlags;

        /// <summary>
        /// Width of the UInt16 Flags field, one flag per bit.
        /// </summary>
        private const Int32 FlagCountConst = 16;

        /// <summary>
        /// Fixed length of the Expressions array; the constructor pads the backing array tunable up
        /// to this many items.
        /// </summary>
        private const Int32 ExpressionCountConst = 5;
        #endregion // Fields

        #region Events
        public event EventHandler FlagValueChanged;

        public event EventHandler NewFlagValueChanged;

        public event EventHandler StickynessValueChanged;

        /// <summary>
        /// Raised once per expression slot whose value changed, carrying that slot's index.
        /// </summary>
        public event EventHandler<ExpressionChangedEventArgs> ExpressionValueChanged;
        #endregion // Events

        #region Properties
        public String Name
        {
            // D3 pads the index to at least three digits, so index 7 gives a "_007" suffix while
            // 1234 stays "_1234".
            get { return String.Format("{0}_{1:D3}", Prop.AttachmentPoint, VariationIndex); }
        }
        
        public Int32 VariationIndex
        {
            get;
            private set;
        }

        public Int32 PropAnchorIndex
        {
            get { return Prop.AnchorIndex; }
        }

        public IProp Prop
        {
            get;
            private set;
        }

        public Int32 ExpressionCount
        {
            get { return ExpressionCountConst; }
        }

        [UndoableProperty]
        public Single[] Expressions
        {
            get { return m_expression; }
            private set
            {
                Single[] previous = m_expression;
                // One event is raised per index whose value differs between the old and new
                // arrays, so callers must assign a new array rather than change the current one in
                // place.
                if (SetPropertyValue(ref m_expression, value, "Expressions") && ExpressionValueChanged != null)
                {
                    for (Int32 i = 0; i < value.Length; ++i)
                    {
                        if (previous[i] != value[i])
                        {
                            ExpressionValueChanged(this, new ExpressionChangedEventArgs(i));
                        }
                    }
                }
            }
        }
        private Single[] m_expression;

        public Int32 FlagCount
        {
            get { return FlagCountConst; }
        }

        public Int32 NewFlagCount
        {
            // One less than the enumeration's value count, matching the offset of one used in
            // ComponentFlagName.
            get { return _componentFlags.Values.Count - 1; }
        }

        [UndoableProperty]
        public UInt16 Flags
        {
            get { return m_flags; }
            private set
            {
                if (SetPropertyValue(ref m_flags, value, "Flags") && FlagValueChanged != null)
                {
                    FlagValueChanged(this, EventArgs.Empty);
                }
            }
        }
        private UInt16 m_flags;

        [UndoableProperty]
        public UInt32 NewFlags
        {
            get { return m_newFlags; }
            private set
            {
                if (SetPropertyValue(ref m_newFlags, value, "NewFlags") && NewFlagValueChanged != null)
                {
                    NewFlagValueChanged(this, EventArgs.Empty);
                }
            }
        }
        private UInt32 m_newFlags;

        [UndoableProperty]
        public Int32 Stickyness
        {
            get { return m_stickyness; }
            private set
            {
                if (SetPropertyValue(ref m_stickyness, value, "Stickyness") && StickynessValueChanged != null)
                {
                    StickynessValueChanged(this, EventArgs.Empty);
                }
            }
        }
        private Int32 m_stickyness;
        #endregion // Properties

        /// <summary>
        /// Initialises a new instance of the <see cref="PedPropVariation"/> class.
        /// </summary>
        /// <param name="parent">
        /// The models parent hierarchical model.
        /// </param>
        /// <param name="prop">
        /// The prop this variation belongs to.
        /// </param>
        /// <param name="variationTunable">
        /// The tunable to use to build this variation.
        /// </param>
        /// <param name="componentFlags">
        /// The enumeration that names the component flags.
        /// </param>
        public PedPropVariation(IModel parent, IProp prop, StructureTunable variationTunable, Parser.Enumeration componentFlags)
            : base(parent)
        {
            this._componentFlags = componentFlags;
            this.Prop = prop;
            // Reads the Byte tunable named "propId"; if it is absent, FirstOrDefault leaves the
            // index at 0.
            this.VariationIndex = (from t in variationTunable.Values.OfType<IntegerTunableBase<Byte>>()
                                  where t.Name == "propId"
                                  select t.Value).FirstOrDefault();
            // The initial array is assigned before any handler is subscribed, so no expression
            // events fire here.
            this.Expressions = new Single[ExpressionCount];

            U16Tunable flagTunable = (from t in variationTunable.Values.OfType<U16Tunable>()
                                      where t.Name == "flags"
                                      select t).FirstOrDefault();

            U32Tunable newFlagTunable = (from t in variationTunable.Values.OfType<U32Tunable>()
                                         where t.Name == "propFlags"
                                         select t).FirstOrDefault();

            U8Tunable stickynessTunable = (from t in variationTunable.Values.OfType<U8Tunable>()
                                           where t.Name == "stickyness"
                                           select t).FirstOrDefault();

            // Each value is copied in before its write-back handler is attached, so loading does
            // not write the same value back into the tunable.
            if (flagTunable != null)
            {
                this.Flags = flagTunable.Value;
                this.FlagValueChanged += (s, e) =>
                {
                    flagTunable.Value = this.Flags;
                };
            }
            if (newFlagTunable != null)
            {
                this.NewFlags = newFlagTunable.Value;
                this.NewFlagValueChanged += (s, e) =>
                {
                    newFlagTunable.Value = this.NewFlags;
                };
            }
            if (stickynessTunable != null)
            {
                this.Stickyness = stickynessTunable.Value;
                this.StickynessValueChanged += (s, e) =>
                {
                    // Stickyness is held as Int32 but stored back through a Byte cast.
                    stickynessTunable.Value = (Byte)this.Stickyness;
                };
            }

            ArrayTunable expressionArray = (from t in variationTunable.Values.OfType<ArrayTunable>()
                                            where t.Name == "expressionMods"
                                            select t).FirstOrDefault();
            if (expressionArray != null)
            {
                for (int i = 0; i < ExpressionCount; ++i)
                {
                    // Slots that are missing or not float tunables get a freshly created element
                    // of the array's declared type appended, and the property slot starts at 0.
                    if (expressionArray.Items.Count > i && expressionArray.Items[i] is FloatTunable)
                    {
                        // Writing into the array directly bypasses the Expressions setter, so
                        // loading raises no events.
                        this.Expressions[i] = (expressionArray.Items[i] as FloatTunable).Value;
                    }
                    else
                    {
                        expressionArray.Add(TunableFactory.Create(expressionArray, (expressionArray.Definition as ArrayMember).ElementType));
                        this.Expressions[i] = 0.0f;
                    }
                }
                // The handler uses the event's index to update the matching tunable item, which
                // the loop above has ensured holds at least ExpressionCount items.
                ExpressionValueChanged += (s, e) =>
                {
                    (expressionArray.Items[e.Index] as FloatTunable).Value = this.Expressions[e.Index];
                };
            }

            ArrayTunable texDataArray = (from t in variationTunable.Values.OfType<ArrayTunable>()
                                         where t.Name == "texData"
                                         select t).FirstOrDefault();
            if (texDataArray != null)
            {
                // Only structure items become texture variations; other item kinds in "texData"
                // are ignored.
                List<StructureTunable> texData = (from t in texDataArray.Items.OfType<StructureTunable>()
                                                  select t).ToList();
                TextureVariations = new PropTextureVariation[texData.Count];
                for (Int32 i = 0; i < texData.Count; ++i)
                {
                    TextureVariations[i] = new PropTextureVariation(this, texData[i]);
                }
            }
            else
            {
                // An empty array, not null, when "texData" is absent, so callers can always
                // enumerate TextureVariations.
                this.TextureVariations = new PropTextureVariation[0];
            }
        }

        #region IFlagVariation<UInt16>
        public void SetFlag(Int32 index, Boolean value)
        {
            // For index 3 the mask is 0x0008, and clearing applies ~0x0008 cast to 0xFFF7; indices
            // of 16 or more shift past the UInt16 cast, give a mask of 0 and leave Flags
            // unchanged.
            UInt16 flag = (UInt16)(1 << index);

            if (value)
            {
                // Going through the Flags property records an undoable change and raises
                // FlagValueChanged, which writes the "flags" tunable.
                Flags |= flag;
            }
            else
            {
                Flags &= (UInt16)~flag;
            }
        }

        public String ComponentFlagName(Int32 index)
        {
            // Index 0 maps to Names[1], since the enumeration's first name is not a flag.
            return this._componentFlags.Names[index + 1];
        }

        public Boolean GetFlag(Int32 index)
        {
            Int32 flag = (1 << index);
            // True only when the bit at this index is set in Flags.
            if ((Flags & flag) == flag)
            {
                return true;
            }
            return false;
        }

        public void SetFlags(UInt16 value)
        {
            this.Flags = value;
        }
        #endregion // IFlagVariation<UInt16>

        #region IFlagVariation
        public void SetNewFlag(Int32 index, Boolean value)
        {
            // Builds a 32-bit mask for NewFlags; setting or clearing through the property raises
            // NewFlagValueChanged, which writes the "propFlags" tunable.
            UInt32 flag = (UInt32)(1 << index);

            if (value)
            {
                NewFlags |= flag;
            }
            else
            {
                NewFlags &= ~flag;
            }
        }

        public Boolean GetNewFlag(Int32 index)
        {
            Int32 flag = (1 << index);
            // NewFlags is cast to Int32 so the test works against the Int32 mask.
            if (((Int32)NewFlags & flag) == flag)
            {
                return true;
            }
            return false;
        }

        public void SetNewFlags(UInt32 value)
        {
            this.NewFlags = value;
        }
        #endregion // IFlagVariation

        #region IStickynessVariation
        public void SetStickyness(Int32 stickyness)
        {
            this.Stickyness = stickyness;
        }
        #endregion // IStickynessVariation

        #region IUserExpressionVariation<Single>
        public void SetUserExpressionIdentifier(Single value, Int32 index)
        {
            // Indices at or beyond the array length are ignored without any change.
            if (index >= Expressions.Length)
            {
                return;
            }

            // A copy is built with only the target slot replaced, so the setter can compare it
            // with the old array and report which index changed.
            Single[] expressions = new Single[ExpressionCount];
            for (Int32 i = 0; i < ExpressionCount; ++i)
            {
                if (i == index)
                {
                    expressions[i] = value;
                }
                else
                {
                    expressions[i] = Expressions[i];
                }
            }

            Expressions = expressions;

            if (ExpressionValueChanged != null)
            {
                // The event is raised again for this index after the setter's own per-index
                // events, so a change at this index is reported twice.
                ExpressionValueChanged(this, new ExpressionChangedEventArgs(index));
            }
        }
        #endregion // IUserExpressionVariation<Single>

        #region IHasTextureVariations Implementation
        /// <summary>
        /// A collection of texture variations that have been specified for this prop variation.
        /// </summary>
        public ITextureVariation[] TextureVariations
        {
            get;
            private set;
        }
        #endregion // IHasTextureVariations Implementation
    } // PedPropVariation
}
