/*
 * Declares a read-only variation linked to a component, both by index and by object.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface IComponentVariation
    {
        #region Properties

        int ComponentIndex { get; }

        IComponent Component { get; }

        #endregion // Properties
    } // IComponentVariation
} // LORVIVIO.Metadata.Characters
