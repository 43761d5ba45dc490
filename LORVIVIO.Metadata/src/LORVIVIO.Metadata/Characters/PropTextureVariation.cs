/*
 * Wraps one prop texture variation structure tunable as an editable model holding six values:
 * texture id, distribution, inclusion and exclusion ids, and inclusion and exclusion bitsets. The
 * constructor finds each named member in the tunable, copies its value into a private field
 * through the matching property, then subscribes to that property's changed event so that every
 * later change is written back into the tunable. Property setters are private and pass a
 * store-and-notify delegate to SetPropertyValue, so the public Set methods are how callers change
 * values. Bitset members are kept as strings in the tunable and converted to and from uint here.
 */
using System;
using System.Linq;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Metadata.Characters
{
    public class PropTextureVariation : HierarchicalModelBase, ITextureVariation, IDistributionVariation, ISetVariation
    {
        #region Member Data
        /// <summary>
        /// These fields change only inside the setter delegates below, which also raise the
        /// matching event; until a member is found in the tunable they stay at 0.
        /// </summary>
        private int m_identifier;
        private int m_distribution;
        private int m_inclusion;
        private int m_exclusion;
        private uint m_inclusionSet;
        private uint m_exclusionSet;
        #endregion

        #region Events
        /// <summary>
        /// Each event fires from its setter delegate after the field is updated. The constructor
        /// attaches a write-back handler to each one whose tunable exists, and other subscribers
        /// run on every later change as well.
        /// </summary>
        public event EventHandler InclusionIdentifierChanged;
        public event EventHandler ExculsionIdentifierChanged;
        public event EventHandler DistributionValueChanged;
        public event EventHandler TextureIdentifierChanged;
        public event EventHandler InclusionSetChanged;
        public event EventHandler ExclusionSetChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Texture identifier that we represent; used to locate the file name for the texture source
        /// </summary>
        [UndoableProperty]
        public int TextureIdentifier
        {
            get { return this.m_identifier; }
            private set
            {
                // SetPropertyValue gets the new value, the current field value, an expression
                // naming the property and a delegate that applies the change; the field is stored
                // and the event raised only through that delegate.
                this.SetPropertyValue(
                    value,
                    this.m_identifier,
                    () => this.TextureIdentifier,
                    new PropertySetDelegate(
                        s =>
                        {
                            // The delegate receives the value as object, so it is unboxed back to
                            // int here; the int properties and the uint set properties each use
                            // their own cast.
                            this.m_identifier = (int)s;
                            if (this.TextureIdentifierChanged != null)
                                this.TextureIdentifierChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Distribution value that we represent; controls relative likelihood of selection of this texture variation
        /// </summary>
        [UndoableProperty]
        public int Distribution
        {
            get { return this.m_distribution; }
            private set
            {
                this.SetPropertyValue(
                    value,
                    this.m_distribution,
                    () => this.Distribution,
                    new PropertySetDelegate(
                        s =>
                        {
                            this.m_distribution = (int)s;
                            if (this.DistributionValueChanged != null)
                                this.DistributionValueChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Inclusion identifier that we represent
        /// </summary>
        [UndoableProperty]
        public int InclusionIdentifier
        {
            get { return this.m_inclusion; }
            private set
            {
                this.SetPropertyValue(
                    value,
                    this.m_inclusion,
                    () => this.InclusionIdentifier,
                    new PropertySetDelegate(
                        s =>
                        {
                            this.m_inclusion = (int)s;
                            if (this.InclusionIdentifierChanged != null)
                                this.InclusionIdentifierChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Exclusion identifier that we represent
        /// </summary>
        [UndoableProperty]
        public int ExclusionIdentifier
        {
            get { return this.m_exclusion; }
            private set
            {
                this.SetPropertyValue(
                    value,
                    this.m_exclusion,
                    () => this.ExclusionIdentifier,
                    new PropertySetDelegate(
                        s =>
                        {
                            this.m_exclusion = (int)s;
                            if (this.ExculsionIdentifierChanged != null)
                                this.ExculsionIdentifierChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Inclusion bitset
        /// </summary>
        [UndoableProperty]
        public uint InclusionSet
        {
            get { return this.m_inclusionSet; }
            private set
            {
                this.SetPropertyValue(
                    value,
                    this.m_inclusionSet,
                    () => this.InclusionSet,
                    new PropertySetDelegate(
                        s =>
                        {
                            this.m_inclusionSet = (uint)s;
                            if (this.InclusionSetChanged != null)
                                this.InclusionSetChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Exclusion bitset
        /// </summary>
        [UndoableProperty]
        public uint ExclusionSet
        {
            get { return this.m_exclusionSet; }
            private set
            {
                this.SetPropertyValue(
                    value,
                    this.m_exclusionSet,
                    () => this.ExclusionSet,
                    new PropertySetDelegate(
                        s =>
                        {
                            this.m_exclusionSet = (uint)s;
                            if (this.ExclusionSetChanged != null)
                                this.ExclusionSetChanged(this, EventArgs.Empty);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Reference to the actual inclusion bitset tunable.
        /// </summary>
        public BitsetTunable InclusionSetTunable { get; private set; }

        /// <summary>
        /// Reference to the actual exclusion bitset tunable.
        /// </summary>
        public BitsetTunable ExclusionSetTunable { get; private set; }

        #endregion

        /// <summary>
        /// Initialises a new instance of the PropTextureVariation class
        /// </summary>
        /// <param name="parent"> Parent object for this item</param>
        /// <param name="variationTunable">Variation tunable to inspect</param>
        public PropTextureVariation(IModel parent, StructureTunable variationTunable) : base(parent)
        {
            // Check to see what values we have in the variation tunable.
            U8Tunable inclusionTunable = variationTunable.Values.OfType<U8Tunable>().Where(t => t.Name == "inclusionId").FirstOrDefault();
            // Each lookup takes the first member with that type and name, or null when there is
            // none. A null member leaves its field at 0 and wires no handler, so later Set calls
            // still change the field and raise the event but write nothing to any tunable.
            U8Tunable exculsionTunable = variationTunable.Values.OfType<U8Tunable>().Where(t => t.Name == "exclusionId").FirstOrDefault();
            U8Tunable textureIdTunable = variationTunable.Values.OfType<U8Tunable>().Where(t => t.Name == "texId").FirstOrDefault();
            U8Tunable distributionTunable = variationTunable.Values.OfType<U8Tunable>().Where(t => t.Name == "distribution").FirstOrDefault();
            InclusionSetTunable = variationTunable.Values.OfType<BitsetTunable>().Where(t => t.Name == "inclusions").FirstOrDefault();
            ExclusionSetTunable = variationTunable.Values.OfType<BitsetTunable>().Where(t => t.Name == "exclusions").FirstOrDefault();

            // Set the member data and add event members
            if (inclusionTunable != null)
            {
                // The value is assigned before the handler is attached, so loading the initial
                // value does not write it back into the tunable.
                this.InclusionIdentifier = inclusionTunable.Value;
                this.InclusionIdentifierChanged += new EventHandler((s,e) =>
                    {
                        // The cast keeps only the low 8 bits in an unchecked context, so an
                        // identifier set to 300 would be stored in the tunable as 44.
                        inclusionTunable.Value = (byte)this.InclusionIdentifier;
                    }
                );
            }

            if (exculsionTunable != null)
            {
                this.ExclusionIdentifier = exculsionTunable.Value;
                this.ExculsionIdentifierChanged += new EventHandler((s, e) =>
                    {
                        exculsionTunable.Value = (byte)this.ExclusionIdentifier;
                    }
                );
            }

            if (textureIdTunable != null)
            {
                this.TextureIdentifier = textureIdTunable.Value;
                this.TextureIdentifierChanged += new EventHandler((s, e) =>
                    {
                        textureIdTunable.Value = (byte)this.TextureIdentifier;
                    }
                );
            }

            if (distributionTunable != null)
            {
                this.Distribution = distributionTunable.Value;
                this.DistributionValueChanged += new EventHandler((s, e) =>
                    {
                        distributionTunable.Value = (byte)this.Distribution;
                    }
                );
            }

            // InclusionSetTunable is a public property, so the handler reads it at the time of
            // each change rather than capturing the lookup result.
            if (InclusionSetTunable != null)
            {
                // The bitset tunable holds its value as text, which ParseSet turns into a number;
                // for example "0x1F" gives 31.
                this.InclusionSet = ParseSet(InclusionSetTunable.Value);
                this.InclusionSetChanged += new EventHandler((s, e) =>
                    {
                        // Written back as a decimal string, so a set loaded as "0x1F" is saved as
                        // "31" after any later change.
                        InclusionSetTunable.Value = this.InclusionSet.ToString();
                    }
                );
            }

            if (ExclusionSetTunable != null)
            {
                // Same text-to-number conversion as the inclusion set; unreadable text gives 0.
                this.ExclusionSet = ParseSet(ExclusionSetTunable.Value);
                this.ExclusionSetChanged += new EventHandler((s, e) =>
                    {
                        ExclusionSetTunable.Value = this.ExclusionSet.ToString();
                    }
                );
            }
        }

        /// <summary>
        /// Parses a set value written in decimal or as 0x hexadecimal; 0 when it is neither.
        /// </summary>
        private static uint ParseSet(String value)
        {
            UInt32 uintVal = 0;
            // Decimal is tried first; only when that fails and the text begins with "0x" or "0X"
            // (the comparison ignores case) is hexadecimal tried. For example "12" gives 12,
            // "0X10" gives 16, and "abc" gives 0.
            if (!UInt32.TryParse(value, out uintVal) && value.StartsWith("0x", true, System.Globalization.CultureInfo.CurrentCulture))
            {
                // The two-character prefix is removed because HexNumber does not accept it. If the
                // remaining digits are not valid hex, TryParse sets the result to 0.
                UInt32.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out uintVal);
            }
            // Both the decimal and the hex attempt leave 0 on failure, so any unparsable text
            // yields an empty set.
            return uintVal;
        }

        /// <summary>
        /// Sets the inclusion identifier to the specified value.
        /// </summary>
        /// <param name="inclusion"></param>
        public void SetInclusionIdentifier(int inclusion)
        {
            // The setters are private, so these Set methods are how outside code changes a value;
            // each goes through the undoable setter and then through the constructor's write-back
            // handler when one was attached.
            this.InclusionIdentifier = inclusion;
        }

        /// <summary>
        /// Sets the exclusion identifier to the specified value.
        /// </summary>
        /// <param name="exculsion"></param>
        public void SetExclusionIdentifier(int exculsion)
        {
            this.ExclusionIdentifier = exculsion;
        }

        /// <summary>
        /// Sets the texture id to the specified value.
        /// </summary>
        /// <param name="identifier"></param>
        public void SetTextureIdentifier(int identifier)
        {
            this.TextureIdentifier = identifier;
        }

        /// <summary>
        /// Sets the distribution to the specified value.
        /// </summary>
        /// <param name="distribution"></param>
        public void SetDistribution(int distribution)
        {
            this.Distribution = distribution;
        }

        /// <summary>
        /// Sets the inclusion set to the specified value.
        /// </summary>
        /// <param name="inclusion"></param>
        public void SetInclusionSet(uint inclusion)
        {
            // The new set is stored as a number and written to the tunable by the constructor's
            // handler in decimal form, for example 5 becomes "5".
            this.InclusionSet = inclusion;
        }

        /// <summary>
        /// Sets the exclusion set to the specified value.
        /// </summary>
        /// <param name="exclusion"></param>
        public void SetExclusionSet(uint exclusion)
        {
            this.ExclusionSet = exclusion;
        }
    }
}
