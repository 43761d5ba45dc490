using System;
using System.Collections.Generic;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// An enumeration definition (an enumdef of a .psc file).
    /// </summary>
    public class Enumeration
    {
        #region Properties
        /// <summary>
        /// The enumeration's type name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// The values by name.
        /// </summary>
        public Dictionary<String, long> Values { get; private set; }

        /// <summary>
        /// The value names in definition order.
        /// </summary>
        public List<String> Names { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises an enumeration with no values yet.
        /// </summary>
        public Enumeration(String name)
        {
            // Both collections start empty. EnumTunable takes Names[0] as its default and reads
            // numbers from Values, so the order of Names matters.
            this.Name = name;
            this.Values = new Dictionary<String, long>();
            this.Names = new List<String>();
        }
        #endregion // Constructor
    } // Enumeration
} // LORVIVIO.Metadata.Parser
