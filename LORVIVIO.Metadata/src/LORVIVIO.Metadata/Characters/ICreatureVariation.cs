/*
 * Declares the components, props and their variations of a creature, each as a read-only array.
 */
namespace LORVIVIO.Metadata.Characters
{

    public interface ICreatureVariation
    {
        #region Properties

        IComponent[] Components { get; }

        IComponentVariation[] ComponentVariations { get; }

        IProp[] Props { get; }

        IPropVariation[] PropVariations { get; }

        #endregion // Properties
    } // ICreatureVariation
} // LORVIVIO.Metadata.Characters
