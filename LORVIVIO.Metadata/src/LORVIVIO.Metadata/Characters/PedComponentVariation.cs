using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Model variation built from a data source
    /// </summary>
    public class PedComponentVariation : HierarchicalModelBase, IVariation, ISetVariation, IComponentVariation, IAudioVariation, IPropMaskVariation, IUserExpressionVariation<float>, IFlagVariation<ushort>, IFlagVariation, IHasTextureVariations, IHasClothFlag
    {
        /// <summary>
        /// Enumeration object containing all of the component flags
        /// </summary>
        private Enumeration _componentFlags;

        /// <summary>
        /// Number of flags, copied from the ped_defines.h file
        /// </summary>
        private const int FlagCountConst = 16;

        /// <summary>
        /// Number of expressions, copied from the ped_defines.h file
        /// </summary>
        private const int ExpressionCountConst = 5;

        /// <summary>
        /// Number of prop mask flags
        /// </summary>
        private const int PropMaskCountConst = 8;

        #region Properties
        /// <summary>
        /// Computed or constant property for the component name
        /// </summary>
        public String Name
        {
            // The index is padded to three digits: component "hair" with index 3 gives "hair_003",
            // and index 1234 gives "hair_1234".
            get { return String.Format("{0}_{1:D3}", Component.Name, VariationIndex); }
        }

        /// <summary>
        /// Component index (i.e. its type)
        /// </summary>
        public int ComponentIndex
        {
            get { return Component.Index; }
        }

        /// <summary>
        /// Numeric identifier for this variation
        /// </summary>
        public int VariationIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// A value representing the component this variation operates on
        /// </summary>
        public IComponent Component
        {
            get;
            private set;
        }

        /// <summary>
        /// A value representing the inclusion identifier
        /// </summary>
        [UndoableProperty]
        public int InclusionIdentifier
        {
            get { return m_inclusion; }
            private set
            {
                // The event fires only when SetPropertyValue returns true, so the tunable
                // write-back handler runs only then. The other setters follow the same pattern.
                if (SetPropertyValue(ref m_inclusion, value, "InclusionIdentifier") && InclusionIdentifierChanged != null)
                    InclusionIdentifierChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value representing the exclusion identifier
        /// </summary>
        [UndoableProperty]
        public int ExclusionIdentifier
        {
            get { return m_exclusion; }
            private set
            {
                if (SetPropertyValue(ref m_exclusion, value, "ExclusionIdentifier") && ExculsionIdentifierChanged != null)
                    ExculsionIdentifierChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value representing the inclusion set
        /// </summary>
        [UndoableProperty]
        public UInt32 InclusionSet
        {
            get { return m_inclusionSet; }
            private set
            {
                if (SetPropertyValue(ref m_inclusionSet, value, "InclusionSet") && InclusionSetChanged != null)
                    InclusionSetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value representing the exclusion set
        /// </summary>
        [UndoableProperty]
        public UInt32 ExclusionSet
        {
            get { return m_exclusionSet; }
            private set
            {
                if (SetPropertyValue(ref m_exclusionSet, value, "ExclusionSet") && ExclusionSetChanged != null)
                    ExclusionSetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The asset name of the identifier of the audio asset that is linked to the variation
        /// </summary>
        [UndoableProperty]
        public string FirstAudioIdentifier
        {
            get { return m_audio; }
            private set
            {
                if (SetPropertyValue(ref m_audio, value, "FirstAudioIdentifier") && FirstAudioIdentifierChanged != null)
                    FirstAudioIdentifierChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The asset name of the identifier of the audio asset that is linked to the variation
        /// </summary>
        [UndoableProperty]
        public string SecondAudioIdentifier
        {
            get { return m_secondAudio; }
            private set
            {
                if (SetPropertyValue(ref m_secondAudio, value, "SecondAudioIdentifier") && SecondAudioIdentifierChanged != null)
                    SecondAudioIdentifierChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value representing if the component has a cloth component
        /// </summary>
        [UndoableProperty]
        public bool HasCloth
        {
            get { return m_hasCloth; }
            private set
            {
                if (SetPropertyValue(ref m_hasCloth, value, "HasCloth") && HasClothFlagChanged != null)
                    HasClothFlagChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Names of the valid audio values (used in editor code to populate drop downs)
        /// </summary>
        public string[] ValidAudioValues
        {
            get;
            set;
        }


        /// <summary>
        /// Number of valid prop mask flags
        /// </summary>
        public int PropMaskCount
        {
            get { return PropMaskCountConst; }
        }

        /// <summary>
        /// The prop mask for the variation
        /// </summary>
        public Byte PropMask
        {
            get { return m_propMask; }
            private set
            {
                if (SetPropertyValue(ref m_propMask, value, "PropMask") && PropMaskValueChanged != null)
                    PropMaskValueChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Number of expressions for this variation
        /// </summary>
        public int ExpressionCount
        {
            get { return ExpressionCountConst; }
        }

        /// <summary>
        /// The array of expressions (stored as floats with no specific range)
        /// </summary>
        [UndoableProperty]
        public Single[] Expressions
        {
            get { return m_expression; }
            private set
            {
                // The old array is captured before assignment so each index can be compared and an
                // event raised per changed slot. This requires previous to be non-null and at
                // least as long as value whenever handlers are attached.
                Single[] previous = m_expression;
                if (SetPropertyValue(ref m_expression, value, "Expressions") && ExpressionValueChanged != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (previous[i] != value[i])
                            ExpressionValueChanged(this, new ExpressionChangedEventArgs(i));
                    }
                }
            }
        }


        /// <summary>
        /// Number of valid flags
        /// </summary>
        public int FlagCount
        {
            get { return FlagCountConst; }
        }

        /// <summary>
        /// The number of valid flags (based on the pedData.enum file)
        /// </summary>
        public int NewFlagCount
        {
            // The first enumeration entry is not counted as a flag. Five enumeration values give
            // four flags, indices 0 to 3.
            get { return _componentFlags.Values.Count - 1; }
        }

        /// <summary>
        /// The old bit mask of flag values.
        /// </summary>
        [UndoableProperty]
        public ushort Flags
        {
            get { return m_flags; }
            private set
            {
                if (SetPropertyValue(ref m_flags, value, "Flags") && FlagValueChanged != null)
                    FlagValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The new bit mask of flag values.
        /// </summary>
        [UndoableProperty]
        public uint NewFlags
        {
            get { return m_newFlags; }
            private set
            {
                if (SetPropertyValue(ref m_newFlags, value, "NewFlags") && NewFlagValueChanged != null)
                    NewFlagValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A list of texture variations
        /// </summary>
        public ITextureVariation[] TextureVariations { get; private set; }

        /// <summary>
        /// The tunable for a bitset of valid vfx components
        /// </summary>
        public BitsetTunable VfxComponents { get; private set; }

        /// <summary>
        /// The bitset tunable for the inclusion sets
        /// </summary>
        public BitsetTunable InclusionSetTunable { get; private set; }

        /// <summary>
        /// The bitset tunable for the exclusion sets
        /// </summary>
        public BitsetTunable ExclusionSetTunable { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Event that fires when the inclusion identifier is changed
        /// </summary>
        public event EventHandler InclusionIdentifierChanged;

        /// <summary>
        /// Event that fires when the exclusion identifier is changed
        /// </summary>
        public event EventHandler ExculsionIdentifierChanged;

        /// <summary>
        /// Event that fires when the inclusion set is changed
        /// </summary>
        public event EventHandler InclusionSetChanged;

        /// <summary>
        /// Event that fires when the exclusion set is changed
        /// </summary>
        public event EventHandler ExclusionSetChanged;

        /// <summary>
        /// Event that fires when the first audio asset changed
        /// </summary>
        public event EventHandler FirstAudioIdentifierChanged;

        /// <summary>
        /// Event that fires when the second audio asset changed
        /// </summary>
        public event EventHandler SecondAudioIdentifierChanged;

        /// <summary>
        /// Event that fires when the cloth flag is changed
        /// </summary>
        public event EventHandler HasClothFlagChanged;

        /// <summary>
        /// Event that fires when the value of the flags changes
        /// </summary>
        public event EventHandler FlagValueChanged;

        /// <summary>
        /// Event that fires when the value of the flags changes
        /// </summary>
        public event EventHandler NewFlagValueChanged;

        /// <summary>
        /// Event that fires when the value of the expressions changes
        /// </summary>
        public event EventHandler<ExpressionChangedEventArgs> ExpressionValueChanged;

        /// <summary>
        /// Event that fires when the value of the prop mask is changed
        /// </summary>
        public event EventHandler PropMaskValueChanged;
        #endregion

        #region Variables
        private int m_inclusion;
        private int m_exclusion;
        private UInt32 m_inclusionSet;
        private UInt32 m_exclusionSet;
        private string m_audio;
        private string m_secondAudio;
        private bool m_hasCloth;
        private Byte m_propMask;
        private Single[] m_expression;
        private ushort m_flags;
        private uint m_newFlags;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PedComponentVariation(IModel parent, IComponent component, Int32 variationIndex, StructureTunable variationTunable, ArrayTunable textures, BoolTunable clothTunable, U8Tunable propMask, Enumeration audioIds, Enumeration componentFlags, Dictionary<string, List<string>> componentAudioIds)
            : base(parent)
        {
            // Kept for NewFlagCount and ComponentFlagName, which both offset past the first
            // enumeration entry.
            _componentFlags = componentFlags;
            string defaultString = string.Empty;
            // The component name is lower-cased before lookup, so keys in componentAudioIds must
            // be lower case unless the dictionary compares case-insensitively.
            if (componentAudioIds.ContainsKey(component.Name.ToLower()))
            {
                string name = component.Name.ToLower();
                ValidAudioValues = new string[componentAudioIds[name].Count];
                for (int i = 0; i < componentAudioIds[name].Count; i++)
                {
                    ValidAudioValues[i] = componentAudioIds[name][i];
                }

                if (audioIds != null)
                {
                    // The default is the first audio id whose value is 0.
                    foreach (KeyValuePair<string, long> pair in audioIds.Values)
                    {
                        if (pair.Value == 0)
                        {
                            defaultString = pair.Key;
                            break;
                        }
                    }

                    // If no id has value 0, the first entry becomes the default. First() throws
                    // when audioIds has no values.
                    if (String.IsNullOrWhiteSpace(defaultString))
                        defaultString = audioIds.Values.First().Key;

                    // The default is used only if the component's own list allows it. Otherwise
                    // the list's first name is used, or null for an empty list.
                    if (componentAudioIds[name].Contains(defaultString))
                    {
                        FirstAudioIdentifier = defaultString;
                    }
                    else
                    {
                        FirstAudioIdentifier = defaultString = componentAudioIds[name].FirstOrDefault();
                    }
                }
                else
                {
                    FirstAudioIdentifier = defaultString = componentAudioIds[name].FirstOrDefault();
                }
            }
            else if (audioIds != null)
            {
                // With no per-component list, every name in audioIds is valid. When neither source
                // exists, ValidAudioValues and FirstAudioIdentifier stay null.
                ValidAudioValues = new string[audioIds.Values.Count];
                int idx = 0;
                foreach (KeyValuePair<string, long> pair in audioIds.Values)
                {
                    ValidAudioValues[idx++] = pair.Key;
                    // Only the first zero-valued entry becomes the default; later ones are still
                    // listed.
                    if (pair.Value == 0 && String.IsNullOrWhiteSpace(defaultString))
                    {
                        defaultString = pair.Key;
                    }
                }

                if (String.IsNullOrWhiteSpace(defaultString))
                    defaultString = audioIds.Values.First().Key;

                FirstAudioIdentifier = defaultString;
            }

            // Name depends on Component and VariationIndex, so it cannot be read before these two
            // lines.
            Component = component;
            VariationIndex = variationIndex;
            // This is assigned before any ExpressionValueChanged handler is attached, because the
            // setter would compare against the null previous array.
            Expressions = new Single[ExpressionCount];

            // Tunables are found by name. A missing tunable leaves its property at the default,
            // with no write-back handler attached.
            U8Tunable inclusionTunable = (from t in variationTunable.Values.OfType<U8Tunable>() where t.Name == "pedXml_inclusionID" select t).FirstOrDefault();
            U8Tunable exclusionTunable = (from t in variationTunable.Values.OfType<U8Tunable>() where t.Name == "pedXml_exclusionID" select t).FirstOrDefault();
            StringTunable audioTunable = (from t in variationTunable.Values.OfType<StringTunable>() where t.Name == "pedXml_audioID" select t).FirstOrDefault();
            StringTunable audioTunable2 = (from t in variationTunable.Values.OfType<StringTunable>() where t.Name == "pedXml_audioID2" select t).FirstOrDefault();
            U16Tunable flagTunable = (from t in variationTunable.Values.OfType<U16Tunable>() where t.Name == "pedXml_flags" select t).FirstOrDefault();
            U32Tunable newFlagTunable = (from t in variationTunable.Values.OfType<U32Tunable>() where t.Name == "flags" select t).FirstOrDefault();
            InclusionSetTunable = (from t in variationTunable.Values.OfType<BitsetTunable>() where t.Name == "inclusions" select t).FirstOrDefault();
            ExclusionSetTunable = (from t in variationTunable.Values.OfType<BitsetTunable>() where t.Name == "exclusions" select t).FirstOrDefault();
            VfxComponents = (from t in variationTunable.Values.OfType<BitsetTunable>() where t.Name == "pedXml_vfxComps" select t).FirstOrDefault();

            if (inclusionTunable != null)
            {
                // The byte is widened on read. The handler casts back to byte, so values outside 0
                // to 255 wrap; for example, 256 is written as 0.
                InclusionIdentifier = inclusionTunable.Value;
                InclusionIdentifierChanged += (s, e) => { inclusionTunable.Value = (byte)InclusionIdentifier; };
            }

            if (exclusionTunable != null)
            {
                ExclusionIdentifier = exclusionTunable.Value;
                ExculsionIdentifierChanged += (s, e) => { exclusionTunable.Value = (byte)ExclusionIdentifier; };
            }

            if (audioTunable != null)
            {
                // A value not in ValidAudioValues is replaced by the default. The replacement is
                // not written back to the tunable until a later change, because the handler is
                // attached afterwards.
                FirstAudioIdentifier = audioTunable.Value;
                if (ValidAudioValues != null && !ValidAudioValues.Contains(audioTunable.Value))
                {
                    FirstAudioIdentifier = defaultString;
                }

                // Each handler is attached after the initial assignment, so loading values never
                // writes them back to the source.
                FirstAudioIdentifierChanged += (s, e) => { audioTunable.Value = FirstAudioIdentifier; };
            }

            if (audioTunable2 != null)
            {
                SecondAudioIdentifier = audioTunable2.Value;
                if (ValidAudioValues != null && !ValidAudioValues.Contains(audioTunable2.Value))
                {
                    SecondAudioIdentifier = defaultString;
                }

                SecondAudioIdentifierChanged += (s, e) => { audioTunable2.Value = SecondAudioIdentifier; };
            }

            if (propMask != null)
            {
                PropMask = propMask.Value;
                PropMaskValueChanged += (s, e) => { propMask.Value = PropMask; };
            }

            if (flagTunable != null)
            {
                Flags = (ushort)flagTunable.Value;
                FlagValueChanged += (s, e) => { flagTunable.Value = Flags; };
            }

            if (newFlagTunable != null)
            {
                NewFlags = (uint)newFlagTunable.Value;
                NewFlagValueChanged += (s, e) => { newFlagTunable.Value = NewFlags; };
            }

            if (clothTunable != null)
            {
                // Value is nullable here, and reading .Value throws when the cloth tunable holds
                // no value.
                HasCloth = clothTunable.Value.Value;
                HasClothFlagChanged += (s, e) => { clothTunable.Value = HasCloth; };
            }

            if (InclusionSetTunable != null)
            {
                // Decimal text is tried first, then a "0x" prefix in any case as hex: "0x1F" gives
                // 31. Text that fails both parses gives 0.
                String value = InclusionSetTunable.Value;

                UInt32 uintVal = 0;
                if (!UInt32.TryParse(value, out uintVal) && value.StartsWith("0x", true, System.Globalization.CultureInfo.CurrentCulture))
                {
                    UInt32.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out uintVal);
                }

                InclusionSet = uintVal;
                // The set is always written back in decimal, so a hex value in the file is saved
                // as "31" rather than "0x1F".
                InclusionSetChanged += (s, e) => { InclusionSetTunable.Value = InclusionSet.ToString(); };
            }

            if (ExclusionSetTunable != null)
            {
                String value = ExclusionSetTunable.Value;

                UInt32 uintVal = 0;
                if (!UInt32.TryParse(value, out uintVal) && value.StartsWith("0x", true, System.Globalization.CultureInfo.CurrentCulture))
                {
                    UInt32.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out uintVal);
                }

                ExclusionSet = uintVal;
                ExclusionSetChanged += (s, e) => { ExclusionSetTunable.Value = ExclusionSet.ToString(); };
            }

            // Missing entries are appended until the array has at least ExpressionCount items.
            // With three stored values, two are added and expressions 3 and 4 start at 0.
            ArrayTunable expressionArray = (from t in variationTunable.Values.OfType<ArrayTunable>() where t.Name == "pedXml_expressionMods" select t).FirstOrDefault();
            if (expressionArray != null)
            {
                for (int i = 0; i < ExpressionCount; i++)
                {
                    if (expressionArray.Items.Count > i && expressionArray.Items[i] is FloatTunable)
                    {
                        Expressions[i] = (expressionArray.Items[i] as FloatTunable).Value;
                    }
                    else
                    {
                        expressionArray.Add(TunableFactory.Create(expressionArray, (expressionArray.Definition as ArrayMember).ElementType));
                        Expressions[i] = 0.0f;
                    }
                }

                // Only the slot named by the event index is written back.
                ExpressionValueChanged += (s, e) => { (expressionArray.Items[e.Index] as FloatTunable).Value = Expressions[e.Index]; };
            }

            // This counts structure items first so the array is sized exactly. Items of other
            // types are skipped and do not leave gaps.
            Int32 textureTunableCount = 0;
            for (Int32 i = 0; i < textures.Items.Count; ++i)
            {
                if (textures.Items[i] is StructureTunable)
                    textureTunableCount++;
            }

            TextureVariations = new ComponentTextureVariation[textureTunableCount];
            Int32 textureIndex = 0;
            for (Int32 i = 0; i < textures.Items.Count; ++i)
            {
                if (textures.Items[i] is StructureTunable)
                    TextureVariations[textureIndex++] = new ComponentTextureVariation(this, textures.Items[i] as StructureTunable);
            }
        }

        #region IComponentVariation Methods
        /// <summary>
        /// Sets the inclusion identifier
        /// </summary>
        /// <param name="inclusion"></param>
        public void SetInclusionIdentifier(int inclusion)
        {
            InclusionIdentifier = inclusion;
        }

        public string ComponentFlagName(int index)
        {
            // This skips the first enumeration name, matching NewFlagCount. Valid indices run from
            // 0 to NewFlagCount - 1.
            return _componentFlags.Names[index + 1];
        }
        #endregion

        #region ISetVariation Methods
        /// <summary>
        /// Sets the exclusion identifier
        /// </summary>
        /// <param name="exculsion"></param>
        public void SetExclusionIdentifier(int exculsion)
        {
            ExclusionIdentifier = exculsion;
        }

        /// <summary>
        /// Sets the inclusion set
        /// </summary>
        /// <param name="inclusion"></param>
        public void SetInclusionSet(UInt32 inclusion)
        {
            InclusionSet = inclusion;
        }

        /// <summary>
        /// Sets the exclusion set
        /// </summary>
        /// <param name="exclusion"></param>
        public void SetExclusionSet(UInt32 exclusion)
        {
            ExclusionSet = exclusion;
        }
        #endregion

        #region IHasAudioVariation Methods
        /// <summary>
        /// Sets the first audio identifier
        /// </summary>
        /// <param name="audio"></param>
        public void SetFirstAudioIdentifier(string audio)
        {
            FirstAudioIdentifier = audio;
        }

        /// <summary>
        /// Sets the second audio identifier
        /// </summary>
        /// <param name="audio"></param>
        public void SetSecondAudioIdentifier(string audio)
        {
            SecondAudioIdentifier = audio;
        }
        #endregion

        #region IClothFlag Methods
        /// <summary>
        /// Sets the cloth flag
        /// </summary>
        /// <param name="hasCloth"></param>
        public void SetHasClothFlag(bool hasCloth)
        {
            HasCloth = hasCloth;
        }
        #endregion

        #region IPropMask Methods
        /// <summary>
        /// Sets the prop mask flag enum value
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetPropMaskFlag(Int32 index, Boolean value)
        {
            // Indices 0 to 7 map to single bits. From 8 to 31 the byte cast makes the mask 0, so
            // nothing changes.
            byte mask = (byte)(1 << index);
            if (value)
            {
                PropMask |= mask;
            }
            else
            {
                // This clears only the selected bit: PropMask 0b0110 with index 1 becomes 0b0100.
                PropMask &= (byte)~mask;
            }
        }

        /// <summary>
        /// Gets the prop mask flag enum value
        /// </summary>
        /// <param name="index"></param>
        public Boolean GetPropMaskFlag(Int32 index)
        {
            // For indices 8 to 31 the mask exceeds a byte, so the result is false.
            int mask = 1 << index;
            if ((PropMask & mask) == mask)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sets the prop mask value
        /// </summary>
        /// <param name="value"></param>
        public void SetPropMask(byte value)
        {
            PropMask = value;
        }
        #endregion

        #region IUserExpressionMods Methods
        /// <summary>
        /// Sets the user expression mod using the index as a reference
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        public void SetUserExpressionIdentifier(Single value, Int32 index)
        {
            // Stop rogue data being set back on to the PED object
            if (index >= Expressions.Length)
                return;

            // A new array is built so the setter receives a different instance and can compare it
            // slot by slot with the old one.
            Single[] expressions = new Single[ExpressionCount];

            for (int i = 0; i < ExpressionCount; i++)
            {
                if (i == index)
                    expressions[i] = value;
                else
                    expressions[i] = Expressions[i];
            }

            Expressions = expressions;

            // This is raised for index even when the setter has already raised it, so handlers can
            // see the same index twice in one call.
            if (ExpressionValueChanged != null)
                ExpressionValueChanged(this, new ExpressionChangedEventArgs(index));
        }
        #endregion

        #region UserFlags Methods
        /// <summary>
        /// Sets the user flag using the index as a reference
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetFlag(int index, Boolean value)
        {
            // Indices 0 to 15 match FlagCount. From 16 to 31 the ushort cast makes the mask 0, so
            // nothing changes.
            ushort mask = (ushort)(1 << index);
            if (value)
            {
                Flags |= mask;
            }
            else
            {
                Flags &= (ushort)~mask;
            }
        }

        /// <summary>
        /// Fetches the user flag using the index as a reference
        /// </summary>
        /// <param name="index"></param>
        public Boolean GetFlag(Int32 index)
        {
            int mask = 1 << index;
            if ((Flags & mask) == mask)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sets the user flags
        /// </summary>
        /// <param name="value"></param>
        public void SetFlags(ushort value)
        {
            Flags = value;
        }

        /// <summary>
        /// Sets the user flag using the index as a reference
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetNewFlag(int index, Boolean value)
        {
            // C# masks shift counts to five bits, so index 32 addresses bit 0. Index 31 gives
            // 0x80000000 after the cast.
            uint mask = (uint)(1 << index);
            if (value)
            {
                NewFlags |= mask;
            }
            else
            {
                NewFlags &= ~mask;
            }
        }

        /// <summary>
        /// Fetches the user flag using the index as a reference
        /// </summary>
        /// <param name="index"></param>
        public Boolean GetNewFlag(Int32 index)
        {
            int mask = 1 << index;
            // Both sides are int, so bit 31 compares correctly even though the mask is negative.
            if (((int)NewFlags & mask) == mask)
                return true;
            else
                return false;
        }
        #endregion
    }

} // LORVIVIO.Metadata.Characters namespace
