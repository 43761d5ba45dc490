/*
 * Declares a read-only contract that exposes a component's name and index.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IComponent
    {
        #region Properties

        string Name { get; }

        int Index { get; }

        #endregion // Properties
    } // IComponent
} // LORVIVIO.Metadata.Characters
