using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Util;
using System.IO;
using System.Xml;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// PedVariationMetaFile handles the loading and deserialising of the PedVariation data
    /// and makes enables us to show that data on a ped component item
    /// </summary>
    public class PedVariationMetaFile : HierarchicalModelBase, IMetaFile
    {

        #region Properties
        /// <summary>
        /// The filename for the file on the disk
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// The definition for the proc file
        /// </summary>
        public Structure Definition { get; private set; }

        /// <summary>
        /// The actual ped variation data information
        /// </summary>
        public PedVariation PedVariation { get; private set; }

        /// <summary>
        /// The selection set used for this ped variation file
        /// </summary>
        public SelectionSets SelectionSets { get; private set; }

        /// <summary>
        /// The root tunable that represents all the member in the players metadata
        /// file.
        /// </summary>
        public StructureTunable FileRootTunable { get; private set; }

        /// <summary>
        /// Meta file the audio id variations are read from. It stays null when built with the
        /// empty-definition constructor.
        /// </summary>
        public MetaFile AudioValuesFile { get; private set; }

        /// <summary>
        /// When this meta file has internal chunks (acts as a combined file) this property
        /// is true.
        /// </summary>
        public bool HasInternalFiles
        {
            // Never a combined file, so GetInternalFilenames always yields nothing.
            get { return false; }
        }

        /// <summary>
        /// The list of filenames that are combined into the base metafile.
        /// </summary>
        public IEnumerable<string> GetInternalFilenames
        {
            get
            {
                yield break;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// This is the constructor used when constructing this meta file from an existing
        /// disk file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="def"></param>
        /// <param name="dictionary"></param>
        /// <param name="audioValues"></param>
        public PedVariationMetaFile(String filename, Structure def, StructureDictionary dictionary, MetaFile audioValues)
            : base(null)
        {
            // Deserialise must run before CreatePedVariation, which needs FileRootTunable for the
            // PedVariation and for the "aSelectionSets" lookup.
            this.AudioValuesFile = audioValues;
            this.Filename = filename;
            this.Definition = def;
            this.Deserialise(filename);
            this.CreatePedVariation(dictionary, audioValues);
        }

        /// <summary>
        /// Constructor used when constructing an empty meta file from a definition
        /// </summary>
        /// <param name="def"></param>
        public PedVariationMetaFile(Structure def, StructureDictionary dictionary)
            : base(null)
        {
            // Filename, FileRootTunable, PedVariation, SelectionSets and AudioValuesFile stay
            // null. Serialise then writes only the declaration and an empty root element.
            this.Definition = def;
        }

        /// <summary>
        /// Constructor that duplicates the given metafile
        /// </summary>
        /// <param name="metadataFile"></param>
        public PedVariationMetaFile(IMetaFile metadataFile, StructureDictionary dictionary, MetaFile audioValues)
            : base(null)
        {
            this.AudioValuesFile = audioValues;
            this.Filename = metadataFile.Filename;
            this.Definition = metadataFile.Definition;
            // The source must be a MetaFile. Otherwise the 'as' cast yields null and reading
            // Members throws a NullReferenceException.
            this.FileRootTunable = (metadataFile as MetaFile).Members;
            // audioValues is read in CreatePedVariation, so it must not be null here.
            this.CreatePedVariation(dictionary, audioValues);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new raw file that represents the meta file.
        /// </summary>
        /// <returns></returns>
        public MetaFile GetRawModel()
        {
            return new MetaFile(this.FileRootTunable);
        }

        /// <summary>
        /// Serialises the profile to an xml file
        /// </summary>
        public void Serialise(String filename)
        {
            try
            {
                XmlDocument doc = null;
                this.Serialise(out doc);
                // Creates the target folder first so saving into a new folder works. An existing
                // folder is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                doc.Save(filename);
            }
            catch (System.Exception ex)
            {
                // Failures from the inner Serialise arrive already wrapped, so ParserExceptions
                // can nest two or three deep.
                throw (new ParserException(String.Format("Exception serialising metadata to file {0}.  See InnerException.", filename), ex));
            }
        }

        /// <summary>
        /// Serialises the metadata file to xml.
        /// </summary>
        private void Serialise(out XmlDocument document)
        {
            try
            {
                document = new XmlDocument();

                // Declaration.
                XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
                document.AppendChild(declaration);

                // File.
                XmlElement root = document.CreateElement(XmlEscape.EscapeDataTypeString(this.Definition.DataType));
                document.AppendChild(root);

                // With no root tunable the document still holds a valid empty root element.
                if (null == FileRootTunable)
                    return;

                foreach (ITunable tunable in FileRootTunable.Values)
                {
                    try
                    {
                        // Members inheriting from a parent are left out. A null InheritParent
                        // counts as false.
                        if (tunable.InheritParent ?? false)
                            continue;
                        
                        // Members that cannot serialise themselves are left out without any error.
                        if (!(tunable is ITunableSerialisable))
                            continue;

                        XmlElement elem = ((ITunableSerialisable)tunable).Serialise(document, false);

                        // If this is a pointer type, check its policy is one that means it has an explicitly typed object
                        if (tunable is PointerTunable)
                        {
                            PointerMember.PointerPolicy ptype = ((PointerMember)(((PointerTunable)tunable).Definition)).Policy;
                            // Only these two policies get a "type" attribute. It comes from the
                            // pointed-to tunable's definition, or from the string value itself.
                            // Any other value adds no attribute.
                            if (ptype == PointerMember.PointerPolicy.ExplicitStructure || ptype == PointerMember.PointerPolicy.Owner)
                            {
                                if (((PointerTunable)tunable).Value is ITunable)
                                    elem.SetAttribute("type", ((ITunable)((PointerTunable)tunable).Value).Definition.FriendlyTypeName);
                                else if (((PointerTunable)tunable).Value is string)
                                    elem.SetAttribute("type", ((PointerTunable)tunable).Value as string);
                            }
                        }
                        root.AppendChild(elem);
                    }
                    catch (Exception ex)
                    {
                        // Adds the member name so a failure points at the member that caused it.
                        throw (new ParserException(String.Format("Exception serialising {0}.  See InnerException.", tunable.Name), ex));
                    }                    
                }
            }
            catch (System.Exception ex)
            {
                throw (new ParserException("Exception serialising metadata to XML.  See InnerException.", ex));
            }
        }

        /// <summary>
        /// Deserialises the metadata file from xml.
        /// </summary>
        private void Deserialise(String filename)
        {
            try
            {

                using (XmlTextReader reader = new XmlTextReader(filename))
                {
                    // Stops the reader from resolving external resources such as DTDs while the
                    // file is parsed.
                    reader.XmlResolver = null;
                    // Skips the declaration, whitespace and comments so the reader sits on the
                    // root element.
                    reader.MoveToContent();
                    this.Deserialise(reader);
                }
            }
            catch (System.Exception ex)
            {
                throw (new ParserException(String.Format("Exception deserialising metadata from file {0}.  See InnerException.", filename), ex));
            }

        }

        /// <summary>
        /// Deserialises the metadata file from xml.
        /// </summary>
        private void Deserialise(XmlTextReader reader)
        {
            try
            {
                if (XmlNodeType.Element == reader.NodeType)
                {
                    // Captured before the factory moves the reader, since IsEmptyElement then no
                    // longer describes the root.
                    bool isEmpty = reader.IsEmptyElement;

                    StructMember rootMember = new StructMember(Definition, Definition);

                    XmlTunableFactory factory = new XmlTunableFactory();
                    ITunable root = factory.Create(null, rootMember, reader);

                    // A root that is not a structure is dropped, and FileRootTunable keeps its
                    // previous value.
                    if (root is StructureTunable)
                        FileRootTunable = root as StructureTunable;

                    if (!isEmpty)
                    {
                        // For a non-empty root, consumes any trailing text and the closing tag
                        // left after the factory.
                        if (XmlNodeType.Text == reader.NodeType)
                            reader.ReadString();

                        if (XmlNodeType.EndElement == reader.NodeType)
                            reader.ReadEndElement();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw (new ParserException(String.Format("Exception deserialising metadata from XML {0}.  See InnerException.", reader.BaseURI), ex));
            }
        }

        /// <summary>
        /// Creates a new ped variation object from the underlying structure tunable
        /// </summary>
        private void CreatePedVariation(StructureDictionary dictionary, MetaFile audioValues)
        {
            // Create the audio id enumerations that we need to pass to the constructor
            // of the ped variation object.
            Enumeration audioIds = null;
            // TryGetValue leaves null when the enumeration is absent. With no audio id enumeration
            // no component gets an entry, and the map passed on is empty.
            dictionary.Enumerations.TryGetValue("workbench::PedVariation::AudioIds", out audioIds);
            Enumeration pedCompFlags = null;
            dictionary.Enumerations.TryGetValue("ePedCompFlags", out pedCompFlags);

            Dictionary<String, List<String>> audioIdVariationValues = new Dictionary<string, List<string>>();
            foreach (ITunable t in audioValues.Members.Values)
            {
                if (t is StructureTunable)
                {
                    // Member names must match the audio values file exactly, spelling included.
                    if (t.Name == "ComponentAudioIds")
                    {
                        foreach (ITunable e in (t as StructureTunable).Values)
                        {
                            if (e is ArrayTunable)
                            {
                                if (e.Name == "audioIdVarations")
                                {
                                    foreach (ITunable v in (e as ArrayTunable).Items)
                                    {
                                        if (v is StructureTunable)
                                        {
                                            if (v.Name == "ComponentAudioId")
                                            {
                                                StringTunable compNameTunable = ((v as StructureTunable)["componentName"] as StringTunable);
                                                BitsetTunable audioValueTunable = ((v as StructureTunable)["audioIds"] as BitsetTunable);
                                                if (compNameTunable != null && audioValueTunable != null)
                                                {

                                                    // Keys are lower-cased component names. When a name
                                                    // repeats, only its first entry is kept.
                                                    if (audioIds != null && !audioIdVariationValues.ContainsKey(compNameTunable.Value.ToLower()))
                                                    {
                                                        audioIdVariationValues.Add(compNameTunable.Value.ToLower(), new List<String>());
                                                        // Ids are added in the enumeration's key order, not
                                                        // in the bitset's order.
                                                        foreach (String k in audioIds.Values.Keys)
                                                        {
                                                            if (audioValueTunable.Value.Contains(k))
                                                            {
                                                                audioIdVariationValues[compNameTunable.Value.ToLower()].Add(k);
                                                            }
                                                        }
                                                    }  
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            Enumeration anchorPoints = null;
            dictionary.Enumerations.TryGetValue("eAnchorPoints", out anchorPoints);
            this.PedVariation = new PedVariation(this, FileRootTunable, audioIds, pedCompFlags, audioIdVariationValues, anchorPoints);
            // The 'as' cast gives null when "aSelectionSets" is absent or is not an array.
            this.SelectionSets = new SelectionSets(FileRootTunable["aSelectionSets"] as ArrayTunable);
        }

        #endregion // Methods
    }
}
