/*
 * Declares what a prop exposes: its attachment point, its anchor index, and three read-only flags.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IProp
    {
        #region Properties

        string AttachmentPoint { get; }

        int AnchorIndex { get; }

        bool HasAlpha { get; }

        bool HasDecal { get; }

        bool HasCutout { get; }

        #endregion // Properties
    } // IProp
} // LORVIVIO.Metadata.Characters
