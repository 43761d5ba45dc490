using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Characters
{
    /// <summary>
    /// Selection sets backing type containing all of the bound names in a list.
    /// </summary>
    public class SelectionSets
    {
        /// <summary>
        /// Local collection of selection sets.
        /// </summary>
        private List<SelectionSet> _sets;

        /// <summary>
        /// Underlying array tunable that drives this instance.
        /// </summary>
        private ArrayTunable _arrayTunable;

        /// <summary>
        /// Selection sets constructor.
        /// </summary>
        /// <param name="arrayTunable">Underlying array tunable for this class.</param>
        public SelectionSets(ArrayTunable arrayTunable)
        {
            // Check for null arguments
            if (arrayTunable == null)
                throw new ArgumentNullException("arrayTunable");

            _arrayTunable = arrayTunable;
            _sets = new List<SelectionSet>();

            // Each array element becomes one selection set, in the same order, so index i of _sets
            // always matches index i of the array tunable. An element that is not a
            // StructureTunable reaches the SelectionSet constructor as null, because of the as
            // cast.
            foreach (ITunable tunable in _arrayTunable.Items)
            {
                _sets.Add(new SelectionSet(tunable as StructureTunable));
            }
        }

        /// <summary>
        /// Collection of selection sets.
        /// </summary>
        public IEnumerable<SelectionSet> Sets
        {
            get
            {
                // The sets are yielded lazily from the live list. Adding or removing a set while a
                // caller is still enumerating makes the next step of the enumeration throw
                // InvalidOperationException.
                if (_sets != null)
                {
                    foreach (SelectionSet set in _sets)
                        yield return set;
                }
            }
        }

        /// <summary>
        /// Adds a new selection set.
        /// </summary>
        /// <param name="name">Name of the selection set to add.</param>
        public SelectionSet AddSelectionSet(String name)
        {
            // Sanity check
            if (_arrayTunable == null)
                return (null);

            // Get the element type out of the definition
            IMember elementType = (_arrayTunable.Definition as ArrayMember).ElementType;
            
            // Create the new struct tunable
            ITunable structTunable = TunableFactory.Create(_arrayTunable, elementType);

            // Create the new selection set
            SelectionSet set = new SelectionSet(structTunable as StructureTunable);

            // Set the default values
            set.ResetValuesToDefault();

            // Set the name
            set.Name = name;

            // Add it to the collection
            _sets.Add(set);

            // Apply all the changes back to the underlying ArrayTunable
            _arrayTunable.Add(structTunable);

            return (set);
        }

        /// <summary>
        /// Removes a selection set at a particular index.
        /// </summary>
        /// <param name="index">Index of the selection set to remove.</param>
        public void RemoveSelectionSet(Int32 index)
        {
            // Both lists are removed at the same index, which keeps them aligned. An index out of
            // range throws ArgumentOutOfRangeException from the first call, before either list
            // changes.
            _sets.RemoveAt(index);
            _arrayTunable.RemoveAt(index);
        }
    } // LORVIVIO.Metadata.Characters.SelectionSets {Class}
} // LORVIVIO.Metadata.Characters {Namespace}
