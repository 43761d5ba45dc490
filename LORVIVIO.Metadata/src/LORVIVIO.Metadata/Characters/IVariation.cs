/*
 * Declares a variation contract whose only member is a get-only name.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IVariation
    {
        #region Properties

        string Name { get; }

        #endregion // Properties
    } // IVariation
} // LORVIVIO.Metadata.Characters
