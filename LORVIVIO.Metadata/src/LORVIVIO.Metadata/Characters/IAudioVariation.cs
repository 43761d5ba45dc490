/*
 * Declares audio identifiers for a variation: two read-only values, each with its own setter
 * method and change event, and the list of valid values.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IAudioVariation
    {
        #region Events

        event EventHandler FirstAudioIdentifierChanged;

        event EventHandler SecondAudioIdentifierChanged;

        #endregion // Events

        #region Properties

        string FirstAudioIdentifier { get; }

        string SecondAudioIdentifier { get; }

        /// <summary>
        /// The list of valid audio values.
        /// </summary>
        string[] ValidAudioValues { get; }

        #endregion // Properties

        #region Methods

        void SetFirstAudioIdentifier(string audio);

        void SetSecondAudioIdentifier(string audio);

        #endregion // Methods
    } // IAudioVariation
} // LORVIVIO.Metadata.Characters
