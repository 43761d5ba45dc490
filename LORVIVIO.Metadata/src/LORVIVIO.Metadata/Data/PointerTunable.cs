using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// A pointer tunable: the structure pointed to, or null.
    /// </summary>
    public class PointerTunable : TunableBase
    {
        /// <summary>
        /// The structure tunable pointed to (null until one is read or set).
        /// </summary>
        public object Value { get; set; }

        public PointerTunable(PointerMember member) : base(member) { }

        /// <summary>
        /// Reads the structure pointed to; an empty element without a type points to nothing.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            this.Value = null;
            // An element with neither children nor a type attribute reads as a null pointer. A
            // type attribute alone gives a structure holding only defaults.
            if (element.HasChildNodes || element.HasAttribute("type"))
            {
                Structure definition = ((PointerMember)this.Definition).Definition;
                // The structure is always built from the pointer member's own definition. The type
                // attribute is only tested for presence and its value is not read.
                StructureTunable value = new StructureTunable(new StructMember(definition, definition), this);
                value.Deserialise(element);
                this.Value = value;
            }
        }

        /// <summary>
        /// Writes the members of the structure pointed to, and its type.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            StructureTunable value = this.Value as StructureTunable;
            if (value != null)
            {
                // A null Value, or any value that is not a StructureTunable, writes an empty
                // element without a type, and that element reads back as null.
                element.SetAttribute("type", value.Definition.FriendlyTypeName);
                value.SerialiseMembers(element);
            }
        }
    } // PointerTunable
} // LORVIVIO.Metadata.Data
