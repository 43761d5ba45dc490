/*
 * Declares a prop mask held as one byte. It can be read or set whole, or per index up to
 * PropMaskCount, and raises an event when it changes.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IPropMaskVariation
    {
        #region Events

        event EventHandler PropMaskValueChanged;

        #endregion // Events

        #region Properties

        int PropMaskCount { get; }

        byte PropMask { get; }

        #endregion // Properties

        #region Methods

        void SetPropMaskFlag(int index, bool value);

        bool GetPropMaskFlag(int index);

        void SetPropMask(byte value);

        #endregion // Methods
    } // IPropMaskVariation
} // LORVIVIO.Metadata.Characters
