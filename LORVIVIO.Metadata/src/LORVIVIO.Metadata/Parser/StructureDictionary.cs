/*
 * Builds the structure and enumeration definitions from .psc XML files in two passes. The first
 * pass registers every structdef under its type and fully reads each enumdef; the second creates
 * each structure's members, so struct, pointer and enum references resolve against everything the
 * call loaded, in any order. CreateMember turns one element into a Member subclass, recursing for
 * an array's element type, and GetStructure resolves structure references or throws
 * ParserException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// The structure definitions by type name, and the enumerations they use, loaded from .psc files.
    /// </summary>
    public class StructureDictionary : Dictionary<String, Structure>
    {
        #region Properties
        /// <summary>
        /// The enumeration definitions by type name.
        /// </summary>
        public Dictionary<String, Enumeration> Enumerations { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises an empty dictionary.
        /// </summary>
        public StructureDictionary()
        {
            this.Enumerations = new Dictionary<String, Enumeration>();
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Loads the definitions of the given .psc files; their structures may refer to each other
        /// and to those loaded before.
        /// </summary>
        public void Load(params String[] filenames)
        {
            // Each new structure paired with its element, kept so its members can be created only
            // after every file of this call is registered.
            List<KeyValuePair<Structure, XmlElement>> structdefs = new List<KeyValuePair<Structure, XmlElement>>();
            foreach (String filename in filenames)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                try
                {
                    document.Load(filename);
                }
                catch (Exception ex)
                {
                    // Read or parse failures are wrapped with the file name; the original
                    // exception is kept as the inner one.
                    throw new ParserException(String.Format("Unable to read definitions file {0}.", filename), ex);
                }

                foreach (XmlElement definition in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    String type = definition.GetAttribute("type");
                    if (definition.Name == "structdef")
                    {
                        Structure structure = new Structure(type);
                        // A type defined again, here or by an earlier Load, replaces the entry;
                        // members already made keep the old Structure object.
                        this[type] = structure;
                        structdefs.Add(new KeyValuePair<Structure, XmlElement>(structure, definition));
                    }
                    else if (definition.Name == "enumdef")
                    {
                        Enumeration enumeration = new Enumeration(type);
                        // Starting at -1 makes an unvalued first entry 0; each later unvalued
                        // entry is the previous value plus one, e.g. A, B value="5", C gives 0, 5,
                        // 6. A value that isn't an integer throws from long.Parse.
                        long value = -1;
                        foreach (XmlElement enumval in definition.ChildNodes.OfType<XmlElement>())
                        {
                            value = enumval.HasAttribute("value") ? long.Parse(enumval.GetAttribute("value")) : value + 1;
                            enumeration.Values[enumval.GetAttribute("name")] = value;
                            // A repeated name overwrites its number in Values but appears twice in
                            // Names.
                            enumeration.Names.Add(enumval.GetAttribute("name"));
                        }
                        this.Enumerations[type] = enumeration;
                    }
                }
            }

            // Second pass: every structdef and enumdef from all the files is now known.
            foreach (KeyValuePair<Structure, XmlElement> structdef in structdefs)
            {
                foreach (XmlElement member in structdef.Value.ChildNodes.OfType<XmlElement>())
                {
                    structdef.Key.Members.Add(this.CreateMember(structdef.Key, member));
                }
            }
        }

        /// <summary>
        /// Creates the member a .psc element declares.
        /// </summary>
        private IMember CreateMember(Structure owner, XmlElement element)
        {
            String type = element.GetAttribute("type");
            Member member;
            switch (element.Name)
            {
                case "bool":
                case "u8":
                case "u16":
                case "u32":
                case "s32":
                case "float":
                case "string":
                    // The name is left null here and set below, after the kind is known.
                    member = new Member(element.Name, null);
                    break;
                case "enum":
                case "bitset":
                    Enumeration enumeration = null;
                    // An empty type attribute leaves the enumeration null, so FriendlyTypeName
                    // falls back to the kind.
                    if (type.Length > 0 && !this.Enumerations.TryGetValue(type, out enumeration))
                        throw new ParserException(String.Format("Unknown enumeration {0} in {1}.", type, owner.DataType));
                    member = new EnumMember(element.Name, null, enumeration);
                    break;
                case "struct":
                    member = new StructMember(owner, this.GetStructure(owner, type));
                    break;
                case "pointer":
                    member = new PointerMember(null, this.GetStructure(owner, type),
                        element.GetAttribute("policy") == "explicit" ? PointerMember.PointerPolicy.ExplicitStructure : PointerMember.PointerPolicy.Owner);
                    break;
                case "array":
                    XmlElement elementType = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                    if (elementType == null)
                        throw new ParserException(String.Format("Array {0} of {1} has no element type.", element.GetAttribute("name"), owner.DataType));
                    // A missing size gives 0, an array of any length; a size that isn't an integer
                    // throws from int.Parse.
                    int size = element.HasAttribute("size") ? int.Parse(element.GetAttribute("size")) : 0;
                    // The first child element declares the element type and is built recursively
                    // with the same owner, so nested arrays work.
                    member = new ArrayMember(null, this.CreateMember(owner, elementType), size);
                    break;
                default:
                    throw new ParserException(String.Format("Unknown member kind {0} in {1}.", element.Name, owner.DataType));
            }

            // An unnamed element, such as an array's element type, is named after its type: a u8
            // is named "u8", a struct its structure's DataType, a pointer "pointer".
            member.Name = element.HasAttribute("name") ? element.GetAttribute("name") : member.FriendlyTypeName;
            return member;
        }

        /// <summary>
        /// Gets a structure that a member of the owner refers to.
        /// </summary>
        private Structure GetStructure(Structure owner, String type)
        {
            Structure structure;
            // Only structures registered by this or an earlier Load are found.
            if (!this.TryGetValue(type, out structure))
                throw new ParserException(String.Format("Unknown structure {0} in {1}.", type, owner.DataType));
            return structure;
        }
        #endregion // Methods
    } // StructureDictionary
} // LORVIVIO.Metadata.Parser
