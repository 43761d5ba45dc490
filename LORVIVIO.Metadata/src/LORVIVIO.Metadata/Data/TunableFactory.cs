using System;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Creates tunables holding their member's default.
    /// </summary>
    public static class TunableFactory
    {
        /// <summary>
        /// Creates the tunable of the member, inside the parent tunable: 0, false, empty, the first enum value,
        /// an empty array (or a fixed array's size in default elements), a structure of defaults, a null pointer.
        /// </summary>
        public static ITunable Create(ITunable parent, IMember member)
        {
            // The kind is compared exactly and is case sensitive. The cast throws
            // InvalidCastException for an IMember not derived from Member, and enum, struct, array
            // and pointer also need their own member classes.
            switch (((Member)member).Kind)
            {
                case "bool": return new BoolTunable(member);
                case "u8": return new U8Tunable(member);
                case "u16": return new U16Tunable(member);
                case "u32": return new U32Tunable(member);
                case "s32": return new S32Tunable(member);
                case "float": return new FloatTunable(member);
                case "string": return new StringTunable(member);
                case "enum": return new EnumTunable((EnumMember)member);
                case "bitset": return new BitsetTunable(member);
                // Only a structure receives the parent tunable.
                case "struct": return new StructureTunable((StructMember)member, parent);
                case "array": return new ArrayTunable((ArrayMember)member);
                case "pointer": return new PointerTunable((PointerMember)member);
                // Reaching this line means a kind outside this list, which fails here as a
                // ParserException naming the kind and the member.
                default: throw new ParserException(String.Format("Unknown member kind {0} of {1}.", ((Member)member).Kind, member.Name));
            }
        }
    } // TunableFactory
} // LORVIVIO.Metadata.Data
