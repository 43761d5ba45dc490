// Stand-in for the maker's LORVIVIO.Platform library (not available here): the platforms a build targets.
namespace LORVIVIO.Platform
{
    /// <summary>
    /// A platform that a branch builds for.
    /// </summary>
    public enum Platform
    {
        Xbox360,
        PS3,
        Win32,
        Win64,
        XboxOne,
        PS4
    } // Platform
} // LORVIVIO.Platform
