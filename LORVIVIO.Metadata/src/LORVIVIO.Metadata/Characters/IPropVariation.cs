/*
 * Declares a read-only variation that pairs a prop with its anchor index.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IPropVariation
    {
        #region Properties

        int PropAnchorIndex { get; }

        IProp Prop { get; }

        #endregion // Properties
    } // IPropVariation
} // LORVIVIO.Metadata.Characters
