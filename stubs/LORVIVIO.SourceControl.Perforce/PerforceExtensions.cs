// Stand-in for the maker's LORVIVIO.SourceControl.Perforce library (not available here): connects a project
// of the tools config to Perforce, here the P4API stand-in and its store.
using LORVIVIO.Base.Configuration;
using P4API;

namespace LORVIVIO.SourceControl.Perforce
{
    /// <summary>
    /// Perforce connections of the tools config's projects.
    /// </summary>
    public static class PerforceExtensions
    {
        /// <summary>
        /// A connection with the project's Perforce settings.
        /// </summary>
        public static P4 SCMConnect(this IProject project)
        {
            return new P4(project.PerforceUser, project.PerforceStore);
        }
    } // PerforceExtensions
} // LORVIVIO.SourceControl.Perforce
