using System;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Represents a pedestrian model prop: hats, ears, clip-ons, hair, etc.
    /// </summary>
    public class PedProp : IProp
    {
        /// <summary>
        /// Computed or constant property for the attachment point name
        /// </summary>
        public String AttachmentPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed or constant property for the anchor index
        /// </summary>
        public int AnchorIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed or constant property for if the prop enables alpha
        /// </summary>
        public bool HasAlpha
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed or constant property for if the prop enables decals
        /// </summary>
        public bool HasDecal
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed or constant property for if the prop enables cutout
        /// </summary>
        public bool HasCutout
        {
            get;
            private set;
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        public PedProp(String point, int anchorIndex, bool alpha, bool decal, bool cutout)
        {
            // Values are stored as given, with no checks. PedVariation passes an anchor point name
            // together with the index it was looked up by, so the two stay paired.
            AttachmentPoint = point;
            AnchorIndex = anchorIndex;
            HasAlpha = alpha;
            HasDecal = decal;
            HasCutout = cutout;
        }
    }

} // LORVIVIO.Metadata.Characters namespace
