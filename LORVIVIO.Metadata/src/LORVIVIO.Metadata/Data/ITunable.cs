using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{

    /// <summary>
    /// A value of a metadata file, made after a member definition.
    /// </summary>
    public interface ITunable
    {
        #region Properties

        /// <summary>
        /// The name of the member the tunable is made after.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The member the tunable is made after.
        /// </summary>
        IMember Definition { get; }

        /// <summary>
        /// Whether the value is inherited from a parent file (null when unknown).
        /// </summary>
        bool? InheritParent { get; }

        #endregion // Properties
    } // ITunable
} // LORVIVIO.Metadata.Data
