using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Model
{

    /// <summary>
    /// A metadata file made after a structure definition.
    /// </summary>
    public interface IMetaFile
    {
        #region Properties

        /// <summary>
        /// The file's path.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// The definition of the file's root structure.
        /// </summary>
        Structure Definition { get; }

        #endregion // Properties
    } // IMetaFile
} // LORVIVIO.Metadata.Model
