using System;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Represents a pedestrian model component: head, torso, berd, etc.
    /// </summary>
    public class PedComponent : IComponent
    {
        /// <summary>
        /// Computed or constant property for the component name
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed or constant property for the component index
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        public PedComponent(String name, int index)
        {
            // Name and index are fixed once constructed and stored as given, with no check for a
            // null name or a negative index.
            Name = name;
            Index = index;
        }
    }

} // LORVIVIO.Metadata.Characters namespace
