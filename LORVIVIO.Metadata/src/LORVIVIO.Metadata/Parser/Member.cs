using System;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// A member of a structure definition, of one of the kinds of the definition format
    /// (bool, u8, u16, u32, s32, float, string; the other kinds have classes of their own).
    /// </summary>
    public class Member : IMember
    {
        #region Properties
        /// <summary>
        /// The member's kind: the element name that declares it in a .psc file.
        /// </summary>
        public String Kind { get; private set; }

        /// <summary>
        /// The member's name; an array element is named after its type.
        /// </summary>
        public String Name { get; internal set; }

        /// <summary>
        /// The name of the member's type.
        /// </summary>
        public virtual String FriendlyTypeName
        {
            // A plain member's type name is its kind, for example u8.
            get { return this.Kind; }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises a member of the given kind and name.
        /// </summary>
        public Member(String kind, String name)
        {
            this.Kind = kind;
            // Kind has to be one of the strings TunableFactory switches on, or creating its
            // tunable throws ParserException.
            this.Name = name;
        }
        #endregion // Constructor
    } // Member

    /// <summary>
    /// An enum member, or a bitset member whose bits may be named by an enumeration.
    /// </summary>
    public class EnumMember : Member
    {
        /// <summary>
        /// The enumeration naming the values (may be null for a bitset).
        /// </summary>
        public Enumeration Enumeration { get; private set; }

        /// <summary>
        /// The enumeration's type name.
        /// </summary>
        public override String FriendlyTypeName
        {
            // An enum or bitset without an enumeration reports its kind instead.
            get { return (this.Enumeration != null) ? this.Enumeration.Name : this.Kind; }
        }

        /// <summary>
        /// Initialises an enum or bitset member.
        /// </summary>
        public EnumMember(String kind, String name, Enumeration enumeration)
            : base(kind, name)
        {
            // The enumeration may be null. An EnumTunable then starts with empty text, and its
            // Value only parses numbers.
            this.Enumeration = enumeration;
        }
    } // EnumMember

    /// <summary>
    /// A member holding a structure.
    /// </summary>
    public class StructMember : Member
    {
        /// <summary>
        /// The definition of the structure the member holds.
        /// </summary>
        public Structure Definition { get; private set; }

        /// <summary>
        /// The structure's type name.
        /// </summary>
        public override String FriendlyTypeName
        {
            // PointerTunable writes this DataType as the type attribute of the structure pointed
            // to.
            get { return this.Definition.DataType; }
        }

        /// <summary>
        /// Initialises a member of the owner structure that holds a structure of the given definition;
        /// it is named after the definition's type until a name is given.
        /// </summary>
        public StructMember(Structure owner, Structure definition)
            : base("struct", definition.DataType)
        {
            // Only the definition is stored. The name defaults to the definition's DataType, which
            // is how the root of a MetaFile and a pointed-to structure get their names.
            this.Definition = definition;
        }
    } // StructMember

    /// <summary>
    /// A member holding a list of elements, all of one member definition.
    /// </summary>
    public class ArrayMember : Member
    {
        /// <summary>
        /// The definition of each element.
        /// </summary>
        public IMember ElementType { get; private set; }

        /// <summary>
        /// The number of elements of a fixed array (0 for an array of any length).
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// Initialises an array member.
        /// </summary>
        public ArrayMember(String name, IMember elementType, int size)
            : base("array", name)
        {
            // The element definition is shared by every element, and TunableFactory creates each
            // element from it.
            this.ElementType = elementType;
            // Size 0 allows any length. A fixed Size only pre-fills defaults, and reading more
            // items than Size keeps all of them.
            this.Size = size;
        }
    } // ArrayMember

    /// <summary>
    /// A member pointing to a structure.
    /// </summary>
    public class PointerMember : Member
    {
        /// <summary>
        /// How the pointed to object is owned and typed.
        /// </summary>
        public enum PointerPolicy
        {
            Owner,
            ExplicitStructure
        }

        /// <summary>
        /// The pointer's policy.
        /// </summary>
        public PointerPolicy Policy { get; private set; }

        /// <summary>
        /// The definition of the structure pointed to.
        /// </summary>
        public Structure Definition { get; private set; }

        /// <summary>
        /// Initialises a pointer member.
        /// </summary>
        public PointerMember(String name, Structure definition, PointerPolicy policy)
            : base("pointer", name)
        {
            // When the pointer is read, the structure is always built from this definition.
            this.Definition = definition;
            this.Policy = policy;
        }
    } // PointerMember
} // LORVIVIO.Metadata.Parser
