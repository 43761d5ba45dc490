using System;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Event arguments for the expression value changed event
    /// </summary>
    public class ExpressionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Index of the expression that was changed
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Constructor, passes the index to the 'Index' property
        /// </summary>
        /// <param name="index"></param>
        public ExpressionChangedEventArgs(int index)
        {
            // Set only here, so handlers get a fixed index they cannot change; the index is not
            // range-checked.
            Index = index;
        }
    }
} // LORVIVIO.Metadata.Characters namespace
