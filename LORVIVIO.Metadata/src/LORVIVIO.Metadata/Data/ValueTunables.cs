using System;
using System.Globalization;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// An integer tunable, written as a value attribute.
    /// </summary>
    public abstract class IntegerTunableBase<T> : TunableBase where T : struct, IConvertible
    {
        /// <summary>
        /// The tunable's value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Initialises a tunable holding 0.
        /// </summary>
        protected IntegerTunableBase(IMember member)
            : base(member)
        {
        }

        /// <summary>
        /// Reads the value attribute; the value stays when there is none.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            // Without the attribute the value stays as it is, which is 0 for a newly created
            // tunable. Text that is not a number throws FormatException. A number outside T's
            // range throws OverflowException, for example "256" for a byte or "-1" for a uint.
            if (element.HasAttribute("value"))
                this.Value = (T)Convert.ChangeType(element.GetAttribute("value"), typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the value attribute.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            // The invariant culture keeps the written text readable by Deserialise whatever the
            // machine's culture.
            element.SetAttribute("value", this.Value.ToString(CultureInfo.InvariantCulture));
        }
    } // IntegerTunableBase<T>

    /// <summary>
    /// An unsigned 8 bit tunable.
    /// </summary>
    public class U8Tunable : IntegerTunableBase<byte>
    {
        public U8Tunable(IMember member) : base(member) { }
    } // U8Tunable

    /// <summary>
    /// An unsigned 16 bit tunable.
    /// </summary>
    public class U16Tunable : IntegerTunableBase<ushort>
    {
        public U16Tunable(IMember member) : base(member) { }
    } // U16Tunable

    /// <summary>
    /// An unsigned 32 bit tunable.
    /// </summary>
    public class U32Tunable : IntegerTunableBase<uint>
    {
        public U32Tunable(IMember member) : base(member) { }
    } // U32Tunable

    /// <summary>
    /// A signed 32 bit tunable.
    /// </summary>
    public class S32Tunable : IntegerTunableBase<int>
    {
        public S32Tunable(IMember member) : base(member) { }
    } // S32Tunable

    /// <summary>
    /// A floating point tunable, written as a value attribute.
    /// </summary>
    public class FloatTunable : TunableBase
    {
        /// <summary>
        /// The tunable's value.
        /// </summary>
        public float Value { get; set; }

        public FloatTunable(IMember member) : base(member) { }

        /// <summary>
        /// Reads the value attribute; the value stays when there is none.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            // The decimal separator is always a point. A comma is accepted as a thousands
            // separator, so "1,5" reads as 15. Without the attribute the value stays as it is.
            if (element.HasAttribute("value"))
                this.Value = float.Parse(element.GetAttribute("value"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the value attribute.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            // R writes enough digits for the same float to parse back unchanged.
            element.SetAttribute("value", this.Value.ToString("R", CultureInfo.InvariantCulture));
        }
    } // FloatTunable

    /// <summary>
    /// A boolean tunable, written as a value attribute.
    /// </summary>
    public class BoolTunable : TunableBase
    {
        /// <summary>
        /// The tunable's value (false until set).
        /// </summary>
        public bool? Value { get; set; }

        public BoolTunable(IMember member)
            : base(member)
        {
            // The value starts as false, not null.
            this.Value = false;
        }

        /// <summary>
        /// Reads the value attribute; the value stays when there is none.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            // XmlConvert accepts "true", "false", "1" and "0". Any other text throws
            // FormatException.
            if (element.HasAttribute("value"))
                this.Value = XmlConvert.ToBoolean(element.GetAttribute("value"));
        }

        /// <summary>
        /// Writes the value attribute.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            // A null value writes no attribute, and that element reads back as false in a newly
            // created tunable.
            if (this.Value.HasValue)
                element.SetAttribute("value", XmlConvert.ToString(this.Value.Value));
        }
    } // BoolTunable

    /// <summary>
    /// Base of the tunables written as element text.
    /// </summary>
    public abstract class TextTunableBase : TunableBase
    {
        /// <summary>
        /// Initialises a tunable holding the given text.
        /// </summary>
        protected TextTunableBase(IMember member, String text)
            : base(member)
        {
            this.Text = text;
        }

        /// <summary>
        /// The text of the element.
        /// </summary>
        protected String Text { get; set; }

        /// <summary>
        /// Reads the element's text.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            // InnerText joins the text of all descendants, and an empty element gives an empty
            // string.
            this.Text = element.InnerText;
        }

        /// <summary>
        /// Writes the text; an empty text leaves an empty element.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            // Null and empty text both write an empty element, which reads back as an empty
            // string.
            if (!String.IsNullOrEmpty(this.Text))
                element.InnerText = this.Text;
        }
    } // TextTunableBase

    /// <summary>
    /// A string tunable.
    /// </summary>
    public class StringTunable : TextTunableBase
    {
        public StringTunable(IMember member) : base(member, String.Empty) { }

        /// <summary>
        /// The tunable's value.
        /// </summary>
        public String Value
        {
            get { return this.Text; }
            set { this.Text = value; }
        }
    } // StringTunable

    /// <summary>
    /// A bitset tunable: the names of its set bits separated by spaces, or a number.
    /// </summary>
    public class BitsetTunable : TextTunableBase
    {
        public BitsetTunable(IMember member) : base(member, String.Empty) { }

        /// <summary>
        /// The tunable's value.
        /// </summary>
        public String Value
        {
            get { return this.Text; }
            set { this.Text = value; }
        }
    } // BitsetTunable

    /// <summary>
    /// An enum tunable, holding a value name of its enumeration (a name the enumeration lacks is kept as written).
    /// </summary>
    public class EnumTunable : TextTunableBase
    {
        /// <summary>
        /// Initialises a tunable holding the enumeration's first value.
        /// </summary>
        public EnumTunable(EnumMember member)
            : base(member, (member.Enumeration != null && member.Enumeration.Names.Count > 0) ? member.Enumeration.Names[0] : String.Empty)
        {
        }

        /// <summary>
        /// The value's name.
        /// </summary>
        public String ValueAsString
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// The value's number (a number written in place of a name is read as it is; 0 when neither).
        /// </summary>
        public long Value
        {
            get
            {
                long value;
                // The text is looked up as a name first, then parsed as a number. With values A =
                // 0 and B = 4, "B" gives 4, "7" gives 7 and "X" gives 0, because TryParse leaves 0
                // when it fails.
                Enumeration enumeration = ((EnumMember)this.Definition).Enumeration;
                if (enumeration == null || !enumeration.Values.TryGetValue(this.Text, out value))
                    long.TryParse(this.Text, out value);
                return value;
            }
        }
    } // EnumTunable
} // LORVIVIO.Metadata.Data
