using System;
using System.Linq;

using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Texture variation built from a data source
    /// </summary>
    public class ComponentTextureVariation : HierarchicalModelBase, ITextureVariation, IDistributionVariation
    {
        /// <summary>
        /// A value that represents the distribution
        /// </summary>
        [UndoableProperty]
        public int Distribution
        {
            get { return m_distribution; }
            private set
            {
                // The change event is raised inside the apply delegate, so listeners such as the
                // tunable write-back run whenever the new value is applied.
                SetPropertyValue(value, m_distribution,
                () => Distribution,
                new PropertySetDelegate(delegate(Object newValue) { m_distribution = (int)newValue; if (DistributionValueChanged != null) DistributionValueChanged(this, EventArgs.Empty); }));
            }
        }

        /// <summary>
        /// A value that represents the texture
        /// </summary>
        [UndoableProperty]
        public int TextureIdentifier
        {
            get { return m_identifier; }
            private set
            {
                SetPropertyValue(value, m_identifier,
                () => TextureIdentifier,
                new PropertySetDelegate(delegate(Object newValue) { m_identifier = (int)newValue; if (TextureIdentifierChanged != null) TextureIdentifierChanged(this, EventArgs.Empty); }));
            }
        }

        #region Variables
        private int m_identifier;
        private int m_distribution;
        #endregion

        #region Events
        /// <summary>
        /// Event that fires when the distribution is changed
        /// </summary>
        public event EventHandler DistributionValueChanged;

        /// <summary>
        /// Event that fires when the texture identifier is changed
        /// </summary>
        public event EventHandler TextureIdentifierChanged;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentTextureVariation(IModel parent, StructureTunable variationTunable)
            : base(parent)
        {
            // Only U8Tunable entries are matched, by exact name; the first match wins, and no
            // match gives null.
            U8Tunable textureIdTunable = (from t in variationTunable.Values.OfType<U8Tunable>() where t.Name == "texId" select t).FirstOrDefault();
            U8Tunable distributionTunable = (from t in variationTunable.Values.OfType<U8Tunable>() where t.Name == "distribution" select t).FirstOrDefault();

            // Without a "texId" tunable the identifier stays at zero, and later changes are kept
            // only in this object.
            if (textureIdTunable != null)
            {
                TextureIdentifier = textureIdTunable.Value;
                // Subscribed after the initial assignment so that loading the value does not write
                // it straight back to the tunable.
                TextureIdentifierChanged += (s, e) => { textureIdTunable.Value = (byte)TextureIdentifier; };
            }

            if (distributionTunable != null)
            {
                Distribution = distributionTunable.Value;
                // The cast keeps only the low byte, so a distribution of 300 is stored in the
                // tunable as 44.
                DistributionValueChanged += (s, e) => { distributionTunable.Value = (byte)Distribution; };
            }
        }

        /// <summary>
        /// Sets the texture identifier
        /// </summary>
        /// <param name="identifier"></param>
        public void SetTextureIdentifier(int identifier)
        {
            TextureIdentifier = identifier;
        }

        /// <summary>
        /// Sets the distribution
        /// </summary>
        /// <param name="distribution"></param>
        public void SetDistribution(int distribution)
        {
            Distribution = distribution;
        }
    }

} // LORVIVIO.Metadata.Characters namespace
