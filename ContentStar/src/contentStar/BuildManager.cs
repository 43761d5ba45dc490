using System;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Platform;

namespace ContentStar
{
    public static class BuildManager
    {
        // A bit per platform folder of a build folder, the bit of the Platform value; the names are the folder names
        [Flags]
        public enum BuildPlatform
        {
            NONE = 0,
            xbox360 = 1 << (int)Platform.Xbox360,
            ps3 = 1 << (int)Platform.PS3,
            x86 = 1 << (int)Platform.Win32,
            x64 = 1 << (int)Platform.Win64,
            xboxone = 1 << (int)Platform.XboxOne,
            ps4 = 1 << (int)Platform.PS4
        }

        public enum BuildType
        {
            NONE,
            ALL
        }

        /// <summary>
        /// Platform is the bit index. C# masks an int shift count to its low five bits, so only
        /// values 0 to 31 map to distinct bits.
        /// </summary>
        public static void addBuildInclusion(ref int buildInclusions, int platform)
        {
            buildInclusions |= 1 << platform;
        }

        public static bool isIncludedInBuild(int buildInclusions, int platform)
        {
            return (buildInclusions & (1 << platform)) != 0;
        }

        /// <summary>
        /// The platform's folder name in a build folder
        /// </summary>
        public static string GetDirectoryPlatformName(Platform platform)
        {
            // Member name of the single bit, e.g. Platform.Win64 gives "x64". A Platform with no
            // BuildPlatform member gives its bit value as digits instead.
            return ((BuildPlatform)(1 << (int)platform)).ToString();
        }

        /// <summary>
        /// The platform folder in a data file path becomes %PLATFORM%
        /// </summary>
        public static void contractFilePath(ref string filePath)
        {
            // The pattern includes both slashes, so filePath must already use / separators. Both
            // slashes are replaced along with the folder name.
            filePath = Regex.Replace(filePath, m_platformFolder, "/%PLATFORM%/", RegexOptions.IgnoreCase);
        }

        public static bool isPlatformPath(string path)
        {
            return Regex.IsMatch(path.Replace('\\', '/'), m_platformFolder, RegexOptions.IgnoreCase);
        }

        // Any platform folder in a path with / separators
        private static readonly string m_platformFolder = "/(" + string.Join("|", ((Platform[])Enum.GetValues(typeof(Platform))).Select(GetDirectoryPlatformName)) + ")/";
    }
}
