// Stand-in for the maker's LORVIVIO.Base.Editor library (not available here): the model base class that the
// Characters classes derive from. It sets a property's value and reports whether it changed; no undo stack.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// A model object.
    /// </summary>
    public interface IModel
    {
    } // IModel

    /// <summary>
    /// Base class of a model that sits in a hierarchy of models.
    /// </summary>
    public abstract class HierarchicalModelBase : IModel
    {
        #region Constructor
        /// <summary>
        /// Initialises a model owned by the given parent (the stand-in keeps no hierarchy).
        /// </summary>
        protected HierarchicalModelBase(IModel parent)
        {
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Stores the value in the field; true when it differed from the field's value.
        /// </summary>
        protected bool SetPropertyValue<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            return true;
        }

        /// <summary>
        /// Calls the setter with the new value when it differs from the old value.
        /// </summary>
        protected void SetPropertyValue<T>(T newValue, T oldValue, Expression<Func<T>> property, PropertySetDelegate setter)
        {
            if (!EqualityComparer<T>.Default.Equals(newValue, oldValue))
                setter(newValue);
        }
        #endregion // Methods
    } // HierarchicalModelBase
} // LORVIVIO.Base.Editor

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Sets a property to the given value.
    /// </summary>
    public delegate void PropertySetDelegate(object newValue);

    /// <summary>
    /// Marks a property whose changes can be undone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UndoablePropertyAttribute : Attribute
    {
    } // UndoablePropertyAttribute
} // LORVIVIO.Base.Editor.Command
