using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// An array tunable: a list of element tunables, written as one Item element each.
    /// </summary>
    public class ArrayTunable : TunableBase, IEnumerable<ITunable>
    {
        #region Properties
        /// <summary>
        /// The elements.
        /// </summary>
        public List<ITunable> Items { get; set; }

        /// <summary>
        /// The element at the index.
        /// </summary>
        public ITunable this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// The number of elements.
        /// </summary>
        public int Length
        {
            get { return this.Items.Count; }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises an array; a fixed array gets its size in default elements.
        /// </summary>
        public ArrayTunable(ArrayMember member)
            : base(member)
        {
            this.Items = new List<ITunable>();
            // A fixed array (Size above 0) starts with Size default elements, and Size 0 starts
            // empty. For example, Size 3 gives three tunables holding their member's default.
            for (int i = 0; i < member.Size; i++)
                this.Items.Add(TunableFactory.Create(this, member.ElementType));
        }
        #endregion // Constructor

        #region Methods
        public void Add(ITunable item)
        {
            this.Items.Add(item);
        }

        public bool Remove(ITunable item)
        {
            return this.Items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.Items.RemoveAt(index);
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        public IEnumerator<ITunable> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Reads one element per child element; a fixed array keeps its default elements past those read.
        /// </summary>
        public override void Deserialise(XmlElement element)
        {
            IMember elementType = ((ArrayMember)this.Definition).ElementType;
            // Every child element is read as one array element, whatever its name, so written Item
            // names are not checked. Text and comment nodes are ignored.
            List<ITunable> read = element.ChildNodes.OfType<XmlElement>().Select(item => XmlTunableFactory.Create(this, elementType, item)).ToList();
            // Read elements replace the defaults from the front. With a fixed size of 4 and 2
            // Items in the file, the result is the 2 read plus the last 2 defaults. With 6 Items,
            // all 6 are kept, because Skip past the end yields nothing.
            this.Items = read.Concat(this.Items.Skip(read.Count)).ToList();
        }

        /// <summary>
        /// Writes one Item element per element.
        /// </summary>
        protected override void SerialiseValue(XmlElement element)
        {
            // Only serialisable elements are written. Each one is named Item, so an element's own
            // name is never used here.
            foreach (ITunableSerialisable item in this.Items.OfType<ITunableSerialisable>())
                element.AppendChild(item.Serialise(element.OwnerDocument, true));
        }
        #endregion // Methods
    } // ArrayTunable
} // LORVIVIO.Metadata.Data
