/*
 * Wraps one tools-config DLC project for the tree. It keeps its title and sub-pack count, and
 * holds an in-build flag that starts false and changes only through setIsInBuild.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Configuration;

namespace contentStar
{
    /// <summary>
    /// A DLC project of the tools config
    /// </summary>
    public class Project
    {
        public string m_title;
        public IProject m_toolsProject;
        public int m_subPackCount;
        private bool m_isInBuild;

        public Project(IProject toolsProject)
        {
            m_toolsProject = toolsProject;
            m_title = toolsProject.Name;
            m_subPackCount = toolsProject.SubPackCount;
            // A project is left out of builds until its root node is checked.
            m_isInBuild = false;
        }

        /// <summary>
        /// The branches whose build folder exists
        /// </summary>
        public List<IBranch> getValidBranches()
        {
            // Folder existence is checked again on every call, so branches that gain or lose their
            // build folder come and go.
            return m_toolsProject.Branches.Values.Where(branch => Directory.Exists(branch.Build)).ToList();
        }

        public void setIsInBuild(bool value)
        {
            m_isInBuild = value;
        }

        public bool getIsInBuild()
        {
            return m_isInBuild;
        }
    }
}
