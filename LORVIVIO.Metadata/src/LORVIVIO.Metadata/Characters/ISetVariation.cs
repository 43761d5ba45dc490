/*
 * Declares inclusion and exclusion values for a variation. Each of the four values has a read-only
 * property, a setter method and its own change event, with the identifiers as int and the sets as
 * uint.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface ISetVariation
    {
        #region Events

        event EventHandler InclusionIdentifierChanged;

        event EventHandler ExculsionIdentifierChanged;

        event EventHandler InclusionSetChanged;

        event EventHandler ExclusionSetChanged;

        #endregion // Events

        #region Properties

        int InclusionIdentifier { get; }

        int ExclusionIdentifier { get; }

        uint InclusionSet { get; }

        uint ExclusionSet { get; }

        #endregion // Properties

        #region Methods

        void SetInclusionIdentifier(int inclusion);

        void SetExclusionIdentifier(int exculsion);

        void SetInclusionSet(uint inclusion);

        void SetExclusionSet(uint exclusion);

        #endregion // Methods
    } // ISetVariation
} // LORVIVIO.Metadata.Characters
