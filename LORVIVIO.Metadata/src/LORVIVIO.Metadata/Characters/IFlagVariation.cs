/*
 * Extends the non-generic IFlagVariation with a flags value of type T, read through a property and
 * changed through SetFlags.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IFlagVariation<T> : IFlagVariation
    {
        #region Properties

        T Flags { get; }

        #endregion // Properties

        #region Methods

        void SetFlags(T value);

        #endregion // Methods
    } // IFlagVariation<T>
} // LORVIVIO.Metadata.Characters
