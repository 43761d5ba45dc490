/*
 * Adds an integer texture identifier, with its own setter and change event, on top of the
 * distribution value inherited from IDistributionVariation.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface ITextureVariation : IDistributionVariation
    {
        #region Events

        event EventHandler TextureIdentifierChanged;

        #endregion // Events

        #region Properties

        int TextureIdentifier { get; }

        #endregion // Properties

        #region Methods

        void SetTextureIdentifier(int identifier);

        #endregion // Methods
    } // ITextureVariation
} // LORVIVIO.Metadata.Characters
