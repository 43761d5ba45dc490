/*
 * Declares an integer Stickyness value read through a property and changed through SetStickyness,
 * paired with an event for change notification.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IStickynessVariation
    {
        #region Events

        event EventHandler StickynessValueChanged;

        #endregion // Events

        #region Properties

        int Stickyness { get; }

        #endregion // Properties

        #region Methods

        void SetStickyness(int stickyness);

        #endregion // Methods
    } // IStickynessVariation
} // LORVIVIO.Metadata.Characters
