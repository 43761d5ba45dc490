using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Creates tunables read from metadata XML.
    /// </summary>
    public class XmlTunableFactory
    {
        /// <summary>
        /// Creates the tunable of the member read from the element at the reader, and moves the reader past it.
        /// </summary>
        public ITunable Create(ITunable parent, IMember member, XmlTextReader reader)
        {
            // ReadNode reads the whole current node with its children and leaves the reader after
            // it. The reader must be on an element, or the cast throws InvalidCastException.
            XmlDocument document = new XmlDocument();
            return Create(parent, member, (XmlElement)document.ReadNode(reader));
        }

        /// <summary>
        /// Creates the tunable of the member read from the element.
        /// </summary>
        public static ITunable Create(ITunable parent, IMember member, XmlElement element)
        {
            // A default tunable is made first and Deserialise only overwrites what the element
            // holds, so anything the element lacks keeps its default.
            ITunable tunable = TunableFactory.Create(parent, member);
            ((ITunableSerialisable)tunable).Deserialise(element);
            return tunable;
        }
    } // XmlTunableFactory
} // LORVIVIO.Metadata.Data
