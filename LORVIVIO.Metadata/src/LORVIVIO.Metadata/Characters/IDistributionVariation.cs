/*
 * Declares an integer distribution value that callers read through a property and change through
 * SetDistribution, with an event for change notification.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IDistributionVariation
    {
        #region Events

        event EventHandler DistributionValueChanged;

        #endregion // Events

        #region Properties

        int Distribution { get; }

        #endregion // Properties

        #region Methods

        void SetDistribution(int distribution);

        #endregion // Methods
    } // IDistributionVariation
} // LORVIVIO.Metadata.Characters
