/*
 * Declares indexed flags on a variation. There are two separate sets, each with a count, a getter,
 * a setter and a change event, and the new set is also exposed as a uint.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IFlagVariation
    {
        #region Events

        event EventHandler FlagValueChanged;

        event EventHandler NewFlagValueChanged;

        #endregion // Events

        #region Properties

        int FlagCount { get; }

        int NewFlagCount { get; }

        uint NewFlags { get; }

        #endregion // Properties

        #region Methods

        void SetFlag(int index, bool value);

        bool GetFlag(int index);

        void SetNewFlag(int index, bool value);

        bool GetNewFlag(int index);

        /// <summary>
        /// Gives the name of the flag at an index.
        /// </summary>
        string ComponentFlagName(int index);

        #endregion // Methods
    } // IFlagVariation
} // LORVIVIO.Metadata.Characters
