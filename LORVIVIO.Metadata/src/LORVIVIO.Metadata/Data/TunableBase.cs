using System;
using System.Xml;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Base of the tunables that are not structures.
    /// </summary>
    public abstract class TunableBase : ITunable, ITunableSerialisable
    {
        #region Properties
        /// <summary>
        /// The name of the member the tunable is made after.
        /// </summary>
        public String Name
        {
            get { return this.Definition.Name; }
        }

        /// <summary>
        /// The member the tunable is made after.
        /// </summary>
        public IMember Definition { get; private set; }

        /// <summary>
        /// Whether the value is inherited from a parent file (null when unknown).
        /// </summary>
        public bool? InheritParent { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises a tunable made after the member.
        /// </summary>
        protected TunableBase(IMember member)
        {
            // InheritParent is left null here, which SerialiseMembers treats as not inherited, so
            // the tunable is written.
            this.Definition = member;
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Creates the tunable's element in the document: named after the tunable, or Item for an array element.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool isArrayItem)
        {
            // Array elements are named Item because ArrayTunable reads children by position. Other
            // elements use the escaped name, which is the name StructureTunable.Deserialise
            // matches on.
            XmlElement element = document.CreateElement(isArrayItem ? "Item" : XmlEscape.EscapeDataTypeString(this.Name));
            // The element exists before the subclass writes into it, so SerialiseValue only adds
            // attributes, text or children.
            this.SerialiseValue(element);
            return element;
        }

        /// <summary>
        /// Reads the tunable's value from its element.
        /// </summary>
        public abstract void Deserialise(XmlElement element);

        /// <summary>
        /// Writes the tunable's value into its element.
        /// </summary>
        protected abstract void SerialiseValue(XmlElement element);
        #endregion // Methods
    } // TunableBase
} // LORVIVIO.Metadata.Data
