using System;

namespace LORVIVIO.Metadata.Util
{
    /// <summary>
    /// Turns type names into XML element names.
    /// </summary>
    public static class XmlEscape
    {
        /// <summary>
        /// Writes a type's scope separators (::) as __ so that the name is a valid element name.
        /// </summary>
        public static String EscapeDataTypeString(String dataType)
        {
            // For example, CDataFileMgr::DataFile becomes CDataFileMgr__DataFile; a single colon
            // is left as it is.
            return dataType.Replace("::", "__");
        }
    } // XmlEscape
} // LORVIVIO.Metadata.Util
