using System;
using System.IO;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;

namespace ContentStar
{
    /// <summary>
    /// Base of the metadata files ContentStar writes: reads one against Globals.META_DICTIONARY and writes it back
    /// </summary>
    public class MetaFileLoader
    {
        protected string m_rootTag;
        protected string m_filePath;
        protected MetaFile m_metaFile;

        /// <summary>
        /// Read the file; false when it does not exist or can't be read (the file is then written new)
        /// </summary>
        public bool read(string path)
        {
            m_filePath = path;
            // Cleared first so a missing or failed read leaves nothing from an earlier file, and
            // findOrCreate then builds a fresh root.
            m_metaFile = null;
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                OutputWindow.appendOutput("Reading " + path, OutputWindow.MessageType.IMPORTANT, true);
                m_metaFile = new MetaFile(path, Globals.META_DICTIONARY);
                return true;
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
                return false;
            }
        }

        public StructureTunable findStructTunableInMetaFile(string tag)
        {
            // Only a file whose root definition is the asked tag counts; a file of any other type
            // reads as nothing.
            if (m_metaFile != null && m_metaFile.Definition.DataType == tag)
            {
                return m_metaFile.Members;
            }
            return null;
        }

        /// <summary>
        /// The root of the tag's definition; a new one when nothing was read
        /// </summary>
        public StructureTunable findOrCreateStructTunableInMetaFile(string tag)
        {
            StructureTunable root = findStructTunableInMetaFile(tag);
            if (root == null)
            {
                // Replaces whatever was read with an empty file of the tag's definition.
                // m_filePath is kept, so write() still targets the path given to read.
                Structure definition = Globals.META_DICTIONARY[tag];
                m_metaFile = new MetaFile(new StructureTunable(new StructMember(definition, definition), null));
                root = m_metaFile.Members;
            }
            return root;
        }

        /// <summary>
        /// Needs read() for the path and a file from read or findOrCreate; m_metaFile is null
        /// otherwise.
        /// </summary>
        public void write()
        {
            m_metaFile.Serialise(m_filePath);
        }
    }
}
