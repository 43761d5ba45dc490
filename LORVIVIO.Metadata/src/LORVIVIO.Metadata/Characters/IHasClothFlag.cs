/*
 * Declares a boolean cloth flag read through HasCloth and changed through SetHasClothFlag, with
 * the HasClothFlagChanged event for notifying listeners of changes.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IHasClothFlag
    {
        #region Events

        event EventHandler HasClothFlagChanged;

        #endregion // Events

        #region Properties

        bool HasCloth { get; }

        #endregion // Properties

        #region Methods

        void SetHasClothFlag(bool hasCloth);

        #endregion // Methods
    } // IHasClothFlag
} // LORVIVIO.Metadata.Characters
