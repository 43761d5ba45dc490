using System.Xml;

namespace LORVIVIO.Metadata.Data
{

    /// <summary>
    /// A tunable that can be written as XML, and read back.
    /// </summary>
    public interface ITunableSerialisable
    {
        #region Methods

        /// <summary>
        /// Creates the tunable's element in the document: named after the tunable, or Item for an array element.
        /// </summary>
        XmlElement Serialise(XmlDocument document, bool isArrayItem);

        /// <summary>
        /// Reads the tunable's value from its element.
        /// </summary>
        void Deserialise(XmlElement element);

        #endregion // Methods
    } // ITunableSerialisable
} // LORVIVIO.Metadata.Data
