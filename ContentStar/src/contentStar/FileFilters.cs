/*
 * Holds two lists of filter strings loaded from an XML file: meta tags that must match exactly,
 * and file-name fragments that may match anywhere in a name. readFiltersFile deserializes a fresh
 * instance and returns null when the file is missing or cannot be read, so callers must handle
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ContentStar
{
    [Serializable, XmlRoot("FileFilters")]
    public class FileFilters
    {   
        /// <summary>
        /// The XmlArray and XmlArrayItem names, not the field names, fix the file format, e.g. a
        /// MetaTagFilters element holding MetaTag children.
        /// </summary>
        [XmlArray("MetaTagFilters"), XmlArrayItem("MetaTag", typeof(string), IsNullable = false)]
        public List<string> m_metaTagFilters = new List<string>();

        [XmlArray("FilenameFilters"), XmlArrayItem("Filename", typeof(string), IsNullable = false)]
        public List<string> m_fileNameFilters = new List<string>();

        public bool isMetaTagFiltered(string metaTag)
        {
            // Exact, case-sensitive match against the list.
            return m_metaTagFilters.Contains(metaTag);
        }

        public bool isFileNameFiltered(string fileName)
        {
            // Case-sensitive substring test: the filter "tmp" matches "level_tmp.xml" but not
            // "level_TMP.xml".
            foreach (String name in m_fileNameFilters)
            {
                if (fileName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        // Deserialize from the XML file into memory
        public static FileFilters readFiltersFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    OutputWindow.appendOutput("Reading " + filePath, OutputWindow.MessageType.IMPORTANT, true);

                    FileFilters filters = new FileFilters();
                    XmlSerializer reader = new XmlSerializer(typeof(FileFilters));
                    using (System.IO.TextReader file = new System.IO.StreamReader(filePath))
                    {
                        filters = (FileFilters)reader.Deserialize(file);
                        file.Close();
                    }
                    return filters;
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
