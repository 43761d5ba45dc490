using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// A structure tunable: its members' tunables by name, in definition order.
    /// </summary>
    public class StructureTunable : Dictionary<String, ITunable>, ITunable, ITunableSerialisable
    {
        #region Properties
        /// <summary>
        /// The name of the member the tunable is made after.
        /// </summary>
        public String Name
        {
            // For a StructMember made by its constructor, this is the definition's DataType until
            // another name is given.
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
        /// Initialises a structure holding every member of its definition with its default.
        /// </summary>
        public StructureTunable(StructMember member, ITunable parent)
        {
            this.Definition = member;
            // Every member of the definition gets a default tunable, so Deserialise always finds
            // an existing key to replace. Two members with the same name make Add throw
            // ArgumentException.
            foreach (IMember child in member.Definition.Members)
                this.Add(child.Name, TunableFactory.Create(this, child));
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Creates the structure's element holding its members.
        /// </summary>
        public XmlElement Serialise(XmlDocument document, bool isArrayItem)
        {
            // An array element is named Item. Otherwise the element is named with the escaped name
            // that Deserialise compares child names against.
            XmlElement element = document.CreateElement(isArrayItem ? "Item" : XmlEscape.EscapeDataTypeString(this.Name));
            this.SerialiseMembers(element);
            return element;
        }

        /// <summary>
        /// Writes the members into the element.
        /// </summary>
        internal void SerialiseMembers(XmlElement element)
        {
            foreach (ITunable tunable in this.Values)
            {
                // Only members whose InheritParent is true are left out. Null counts as not
                // inherited, so such a member is written.
                if (!(tunable.InheritParent ?? false) && tunable is ITunableSerialisable)
                    element.AppendChild(((ITunableSerialisable)tunable).Serialise(element.OwnerDocument, false));
            }
        }

        /// <summary>
        /// Reads the members the element holds; the others keep their defaults and unknown elements are skipped.
        /// </summary>
        public void Deserialise(XmlElement element)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                // A child matches a member only when its name equals the escaped key, and the
                // first such key is used. A child with no matching key is skipped, and members
                // with no child keep their defaults.
                String name = this.Keys.FirstOrDefault(key => XmlEscape.EscapeDataTypeString(key) == child.Name);
                if (name != null)
                    this[name] = XmlTunableFactory.Create(this, this[name].Definition, child);
            }
        }
        #endregion // Methods
    } // StructureTunable
} // LORVIVIO.Metadata.Data
