using System;
using System.Xml;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Model
{
    /// <summary>
    /// A metadata file: its root structure tunable, read from or written to XML.
    /// </summary>
    public class MetaFile : IMetaFile
    {
        #region Properties
        /// <summary>
        /// The file's path (null for a file made in memory).
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// The definition of the file's root structure.
        /// </summary>
        public Structure Definition { get; private set; }

        /// <summary>
        /// The root structure tunable.
        /// </summary>
        public StructureTunable Members { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Reads a metadata file whose root element names a structure of the dictionary.
        /// </summary>
        public MetaFile(String filename, StructureDictionary dictionary)
        {
            this.Filename = filename;
            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                // With no resolver, external resources such as a DTD are not fetched while
                // reading.
                reader.XmlResolver = null;
                // This skips the declaration, whitespace and comments, so reader.Name is the root
                // element's name.
                reader.MoveToContent();

                Structure definition;
                // Root element names write "::" as "__". For example, Ns__Type is looked up as
                // Ns::Type.
                if (!dictionary.TryGetValue(reader.Name.Replace("__", "::"), out definition))
                    throw new ParserException(String.Format("No definition for the root element {0} of {1}.", reader.Name, filename));

                this.Definition = definition;
                // The root is a StructMember of its own definition, so it is named after the
                // definition's DataType, and it has no parent.
                this.Members = (StructureTunable)new XmlTunableFactory().Create(null, new StructMember(definition, definition), reader);
            }
        }

        /// <summary>
        /// Makes a metadata file of a root structure tunable.
        /// </summary>
        public MetaFile(StructureTunable members)
        {
            this.Members = members;
            // members.Definition must be a StructMember, or the cast throws. Filename stays null.
            this.Definition = ((StructMember)members.Definition).Definition;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Writes the file.
        /// </summary>
        public void Serialise(String filename)
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
            // The root is written with isArrayItem false, so its element is named after the root
            // structure tunable's escaped name.
            document.AppendChild(this.Members.Serialise(document, false));
            document.Save(filename);
        }
        #endregion // Methods
    } // MetaFile
} // LORVIVIO.Metadata.Model
