/*
 * Declares a type that exposes its texture variations as a get-only array property.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IHasTextureVariations
    {
        #region Properties

        ITextureVariation[] TextureVariations { get; }

        #endregion // Properties
    } // IHasTextureVariations
} // LORVIVIO.Metadata.Characters
