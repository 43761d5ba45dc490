using System;
using System.Collections.Generic;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// A structure definition (a structdef of a .psc file): its type and its members in order.
    /// </summary>
    public class Structure
    {
        #region Properties
        /// <summary>
        /// The structure's type name, as written in the definitions (e.g. CDataFileMgr::DataFile).
        /// </summary>
        public String DataType { get; private set; }

        /// <summary>
        /// The structure's name: its type name.
        /// </summary>
        public String Name
        {
            // Because the name is the type, two structures of one type cannot be told apart by
            // name.
            get { return this.DataType; }
        }

        /// <summary>
        /// The structure's members in definition order.
        /// </summary>
        public List<IMember> Members { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises a structure definition with no members yet.
        /// </summary>
        public Structure(String dataType)
        {
            this.DataType = dataType;
            // Members stays empty until StructureDictionary.Load has read every file, which lets
            // members refer to structures defined later.
            this.Members = new List<IMember>();
        }
        #endregion // Constructor
    } // Structure
} // LORVIVIO.Metadata.Parser
