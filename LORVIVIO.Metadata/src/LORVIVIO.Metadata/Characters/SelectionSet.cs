using System;
using System.Linq;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Model;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Wraps a selection set StructureTunable without copying it; every accessor reads or writes
    /// the underlying tunables in place, so changes land in the tunable passed to the constructor.
    /// </summary>
    public class SelectionSet
    {
        #region Member Data
        private StructureTunable _tunable = null;
        private ArrayTunable _drawableIndices = null;
        private ArrayTunable _textureIndices = null;
        private ArrayTunable _anchorIndices = null;
        private ArrayTunable _propDrawableIndices = null;
        private ArrayTunable _propTextureIndices = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the SelectionSet class
        /// </summary>
        /// <param name="tunable">Selection set tunable to inspect</param>
        public SelectionSet(StructureTunable tunable)
        {
            _tunable = tunable;

            // Each 'as' cast gives null when the field is not an ArrayTunable. Construction still
            // succeeds, and the failure only appears as a NullReferenceException when that array
            // is first used.
            _drawableIndices = _tunable["compDrawableId"] as ArrayTunable;
            _textureIndices = _tunable["compTexId"] as ArrayTunable;
            _anchorIndices = _tunable["propAnchorId"] as ArrayTunable;
            _propDrawableIndices = _tunable["propDrawableId"] as ArrayTunable;
            _propTextureIndices = _tunable["propTexId"] as ArrayTunable;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name of the selection set.
        /// </summary>
        public String Name
        {
            get
            {
                // The name is read and written directly on the shared tunable. A 'name' field that
                // is not a StringTunable throws here.
                return (_tunable["name"] as StringTunable).Value;
            }
            set
            {
                (_tunable["name"] as StringTunable).Value = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the drawable id for a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetDrawableId(int index, byte value)
        {
            (_drawableIndices.Items[index] as U8Tunable).Value = value;
        }

        /// <summary>
        /// Gets the drawable id for a specific index
        /// </summary>
        /// <param name="index"></param>
        public byte GetDrawableId(int index)
        {
            // Nothing here checks the index, so the Items indexer decides what an out-of-range
            // index does. An element that is not a U8Tunable throws a NullReferenceException. The
            // same holds for every get/set pair in this class.
            return ((_drawableIndices.Items[index] as U8Tunable)).Value;
        }

        /// <summary>
        /// Sets the texture id for a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetTextureId(int index, byte value)
        {
            (_textureIndices.Items[index] as U8Tunable).Value = value;
        }

        /// <summary>
        /// Gets the texture id for a specific index
        /// </summary>
        /// <param name="index"></param>
        public byte GetTextureId(int index)
        {
            return ((_textureIndices.Items[index] as U8Tunable)).Value;
        }

        /// <summary>
        /// Sets the anchor id for a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetAnchorId(int index, byte value)
        {
            (_anchorIndices.Items[index] as U8Tunable).Value = value;
        }

        /// <summary>
        /// Gets the anchor id for a specific index
        /// </summary>
        /// <param name="index"></param>
        public byte GetAnchorId(int index)
        {
            return ((_anchorIndices.Items[index] as U8Tunable)).Value;
        }

        /// <summary>
        /// Sets the prop drawable id for a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetPropDrawableId(int index, byte value)
        {
            (_propDrawableIndices.Items[index] as U8Tunable).Value = value;
        }

        /// <summary>
        /// Gets the prop drawable id for a specific index
        /// </summary>
        /// <param name="index"></param>
        public byte GetPropDrawableId(int index)
        {
            return ((_propDrawableIndices.Items[index] as U8Tunable)).Value;
        }

        /// <summary>
        /// Sets the prop texture id for a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetPropTextureId(int index, byte value)
        {
            (_propTextureIndices.Items[index] as U8Tunable).Value = value;
        }

        /// <summary>
        /// Gets the prop texture id for a specific index
        /// </summary>
        /// <param name="index"></param>
        public byte GetPropTextureId(int index)
        {
            return ((_propTextureIndices.Items[index] as U8Tunable)).Value;
        }

        /// <summary>
        /// Sets all of the values to 255; the default
        /// </summary>
        public void ResetValuesToDefault()
        {
            // OfType skips elements that are not U8Tunable, so reset tolerates mixed arrays where
            // the indexed accessors would throw. A null array stops the reset there, leaving later
            // arrays unchanged.
            foreach (U8Tunable child in _drawableIndices.OfType<U8Tunable>())
            {
                // 255 is byte.MaxValue, the value this class treats as the default for every slot.
                child.Value = 255;
            }

            foreach (U8Tunable child in _textureIndices.OfType<U8Tunable>())
            {
                child.Value = 255;
            }

            foreach (U8Tunable child in _propDrawableIndices.OfType<U8Tunable>())
            {
                child.Value = 255;
            }

            foreach (U8Tunable child in _propTextureIndices.OfType<U8Tunable>())
            {
                child.Value = 255;
            }

            foreach (U8Tunable child in _anchorIndices.OfType<U8Tunable>())
            {
                child.Value = 255;
            }
        }
        #endregion
    }
}
