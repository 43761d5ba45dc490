/*
 * Declares per-index user expressions of type T. They are read as an array sized by
 * ExpressionCount and set one index at a time, with a change event that carries
 * ExpressionChangedEventArgs.
 */
using System;

namespace LORVIVIO.Metadata.Characters
{

    public interface IUserExpressionVariation<T>
    {
        #region Events

        event EventHandler<ExpressionChangedEventArgs> ExpressionValueChanged;

        #endregion // Events

        #region Properties

        int ExpressionCount { get; }

        T[] Expressions { get; }

        #endregion // Properties

        #region Methods

        void SetUserExpressionIdentifier(T value, int index);

        #endregion // Methods
    } // IUserExpressionVariation<T>
} // LORVIVIO.Metadata.Characters
