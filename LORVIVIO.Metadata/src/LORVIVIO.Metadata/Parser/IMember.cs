namespace LORVIVIO.Metadata.Parser
{

    /// <summary>
    /// A member of a structure definition.
    /// </summary>
    public interface IMember
    {
        #region Properties

        /// <summary>
        /// The member's name; an array element is named after its type.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name of the member's type (a kind such as u8, or a structure or enumeration type).
        /// </summary>
        string FriendlyTypeName { get; }

        #endregion // Properties
    } // IMember
} // LORVIVIO.Metadata.Parser
