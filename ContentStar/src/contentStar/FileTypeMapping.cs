/*
 * Maps files to type names using rules read from an XML file beside the executable. Each
 * FileTypeMapping rule matches either the root tag of a file's content or substrings of a path
 * string. FileTypeMappingMgr keeps the rule list in a static instance that readTypeMappings
 * replaces and saveTypeMappings writes back after checking the file out. getFileType tries
 * root-tag rules first and then path rules, while addTypeMapping runs the same lookup but uses
 * dialogs to offer adding a missing rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using LORVIVIO.Metadata.Model;
using System.Xml;

namespace ContentStar
{
    [Serializable]
    public class FileTypeMapping
    {
        /// <summary>
        /// Stored by name in the MappingType attribute; DFMT_NONE never matches, because
        /// foundMapping handles only the other two values.
        /// </summary>
        public enum MappingType
        {
            DFMT_NONE = 0,
            DFMT_NAME_OR_EXTENSION,
            DFMT_ROOT_METATAG
        }
        [XmlAttribute("FileType")]
        public string m_fileType;
        [XmlAttribute("MappingType")]
        public MappingType m_mappingType;
        [XmlAttribute("Value")]
        public string m_mappingValue;

        /// <summary>
        /// True only when this rule's type equals targetMapping and the search string satisfies its
        /// criteria; any other combination returns false.
        /// </summary>
        public bool foundMapping(MappingType targetMapping, string mappingSearchString)
        {   
            if (targetMapping == m_mappingType)
            {
                string[] splitCriteria = m_mappingValue.Split(',');
                mappingSearchString = mappingSearchString.ToLower();
                // Name/extension rules need every part as a case-insensitive substring:
                // "char,.xml" matches "data\char_hero.xml" but not "char_hero.meta".
                if (targetMapping == MappingType.DFMT_NAME_OR_EXTENSION)
                {   
                    foreach (string searchTarget in splitCriteria)
                    {
                        if (!mappingSearchString.Contains(searchTarget.ToLower()))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else if (targetMapping == MappingType.DFMT_ROOT_METATAG)
                {
                    foreach (string searchTarget in splitCriteria)
                    {
                        if (String.Compare(searchTarget, mappingSearchString, true) == 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
    }

    [Serializable, XmlRoot("FileTypeMappings")]
    public class FileTypeMappingMgr
    {
        [XmlArray("Items"), XmlArrayItem("Mapping", typeof(FileTypeMapping), IsNullable = false)]
        public List<FileTypeMapping> m_typeMappings;

        [XmlIgnore]
        public List<FileTypeMapping> MappingList
        {
            get { return m_typeMappings; }
        }

        [XmlIgnore]
        static FileSystemWatcher m_fileWatcher;
        /// <summary>
        /// Shared instance; after initialise it holds an empty list, so getFileType returns null
        /// until mappings are read or added.
        /// </summary>
        [XmlIgnore]
        static FileTypeMappingMgr m_fileTypeMapMgrInst;

        public static void initialise()
        {
            m_fileTypeMapMgrInst = new FileTypeMappingMgr();
        }

        [XmlIgnore]
        public static FileTypeMappingMgr GetInstance
        {
            get
            {
                return m_fileTypeMapMgrInst;
            }
        }
        /// <summary>
        /// The watcher is created once, for the first path passed in; later calls with any path do
        /// nothing.
        /// </summary>
        private static void setupTypeMappingsWatcher(string fullPath)
        {
            if (m_fileWatcher == null)
            {
                m_fileWatcher = new System.IO.FileSystemWatcher();
                Globals.setupFileWatcher(m_fileWatcher, fullPath);
            }
        }

        /// <summary>
        /// Replaces the shared instance only when the file exists and deserializes; otherwise the
        /// previous instance and its rules stay in place, and the watcher is set up only after a
        /// successful read.
        /// </summary>
        public static void readTypeMappings()
        {
            try
            {
                string typeMappingFile = Path.Combine(Application.StartupPath, Globals.FILE_TYPE_MAPPING_FILE);
                if (File.Exists(typeMappingFile))
                {
                    OutputWindow.appendOutput("Reading " + typeMappingFile, OutputWindow.MessageType.IMPORTANT, true);
                    XmlSerializer reader = new XmlSerializer(typeof(FileTypeMappingMgr));
                    using (System.IO.TextReader file = new System.IO.StreamReader(typeMappingFile))
                    {
                        m_fileTypeMapMgrInst = (FileTypeMappingMgr)reader.Deserialize(file);
                        setupTypeMappingsWatcher(typeMappingFile);
                        file.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Opens the file for add/edit first, then turns watcher events off for the write and back
        /// on afterwards, also on failure, so this save raises no watcher events; the watcher is
        /// created here if this is the first save.
        /// </summary>
        public static void saveTypeMappings()
        {
            try
            {
                string typeMappingFile = Path.Combine(Application.StartupPath, Globals.FILE_TYPE_MAPPING_FILE);
                OutputWindow.appendOutput("Saving " + typeMappingFile, OutputWindow.MessageType.IMPORTANT, true);
                CommandPrompt.perforceCheckout(typeMappingFile);
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = false;
                }
                XmlSerializer writer = new XmlSerializer(typeof(FileTypeMappingMgr));
                using (TextWriter file = new StreamWriter(typeMappingFile))
                {
                    writer.Serialize(file, m_fileTypeMapMgrInst);
                    file.Close();
                }
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = true;
                }
                setupTypeMappingsWatcher(typeMappingFile);
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        // constructor
        public FileTypeMappingMgr()
        {
            m_typeMappings = new List<FileTypeMapping>();
        }

        /// <summary>
        /// Tries the file first as a meta file through Globals.META_DICTIONARY and then as plain
        /// XML, returning the first element name found; both attempts swallow their exceptions, so
        /// the result is null when neither works.
        /// </summary>
        private string findRootTag(string filePath)
        {
            try
            {
                var metaFile = new MetaFile(filePath, Globals.META_DICTIONARY);
                if (metaFile != null && metaFile.Definition != null)
                {
                    return metaFile.Definition.Name;
                }
            }
            catch (Exception)
            {
                // Do nothing MetaFile attempted to read a non-readable meta file.
            }

            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    if (sr != null)
                    {
                        XmlReader reader = XmlReader.Create(sr);
                        // MoveToContent skips the declaration, comments and whitespace to reach
                        // the first element, whose name is returned without reading further.
                        if (reader != null && reader.MoveToContent() == XmlNodeType.Element)
                        {
                            return reader.Name;
                        }
                    }
                }
            } 
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// An existing root-tag rule wins; otherwise the user may map the found tag to enumMapping,
        /// or type a path fragment to match. Returns string.Empty when every prompt is declined or
        /// cancelled, and rules added here stay in memory until saveTypeMappings.
        /// </summary>
        public string addTypeMapping(string filePath, string enumMapping)
        {
            string rootTag = findRootTag(filePath);
            if (rootTag != null)
            {
                foreach (FileTypeMapping mapping in m_typeMappings)
                {
                    if (mapping.foundMapping(FileTypeMapping.MappingType.DFMT_ROOT_METATAG, rootTag))
                    {   
                        return mapping.m_fileType;
                    }
                }

                // ask user if they want to add this mapping
                if (MessageBox.Show("Would you like to add this mapping?\nEnum: " + enumMapping + " -> Root Tag: " + rootTag,
                    "Add missing mapping", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    FileTypeMapping newMapping = new FileTypeMapping();
                    newMapping.m_fileType = enumMapping;
                    newMapping.m_mappingType = FileTypeMapping.MappingType.DFMT_ROOT_METATAG;
                    newMapping.m_mappingValue = rootTag;
                    m_typeMappings.Add(newMapping);
                    return enumMapping;
                }
            }

            string hintMapping = string.Empty;
            // if we get to here no mapping could be found for this meta tag
            // show an input dialog asking to enter mapping value and map the file to
            if (Globals.InputBox("File path mapping value required", "Enter file path mapping value for " + filePath + " (" + enumMapping + "):", ref hintMapping, contentStar.Program.getForm()) == DialogResult.OK && hintMapping.Length > 0)
            {   
                // The typed hint, not filePath, is tested against existing path rules, so a
                // matching rule returns its own type even when it differs from enumMapping.
                foreach (FileTypeMapping mapping in m_typeMappings)
                {
                    if (mapping.foundMapping(FileTypeMapping.MappingType.DFMT_NAME_OR_EXTENSION, hintMapping))
                    {
                        return mapping.m_fileType;
                    }
                }

                // ask user if they want to add this mapping to matches the filename/extension
                if (MessageBox.Show("Would you like to add this mapping?\nEnum: " + enumMapping + " -> Path Mapping: " + hintMapping,
                    "Add missing mapping", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    FileTypeMapping newMapping = new FileTypeMapping();
                    newMapping.m_fileType = enumMapping;
                    newMapping.m_mappingType = FileTypeMapping.MappingType.DFMT_NAME_OR_EXTENSION;
                    newMapping.m_mappingValue = hintMapping;
                    m_typeMappings.Add(newMapping);
                    return enumMapping;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Root-tag rules are tried in list order, then path rules against the full path, so rule
        /// order in the file settles overlaps; returns null, not an empty string, when nothing
        /// matches or an error occurs.
        /// </summary>
        public string getFileType(string filePath)
        {
            try
            {
                string rootTag = findRootTag(filePath);
                if (rootTag != null)
                {
                    foreach (FileTypeMapping mapping in m_typeMappings)
                    {
                        if (mapping.foundMapping(FileTypeMapping.MappingType.DFMT_ROOT_METATAG, rootTag))
                        {   
                            return mapping.m_fileType;
                        }
                    }
                }

                // check for filename/extension mapping
                foreach (FileTypeMapping mapping in m_typeMappings)
                {
                    if (mapping.foundMapping(FileTypeMapping.MappingType.DFMT_NAME_OR_EXTENSION, filePath))
                    {
                        return mapping.m_fileType;
                    }
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }
            return null;
        }
    }
}
