/*
 * Defines the tree nodes for content folders and files, and a comparer that orders them.
 * NodeSorter puts folders ahead of other node types and orders nodes of the same type by their
 * text. Each node keeps a platform bitmask. The constructor adds every Platform value to it.
 * Setting FullFilePath rebuilds the mask from the node's branch targets and any platform directory
 * found in the path, so ContentProject and Branch must be assigned first. The Internal flag and
 * the project-relative path are only computed when their methods are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using LORVIVIO.Base.Configuration;
using LORVIVIO.Platform;

namespace contentStar
{
    public class NodeSorter : IComparer
    {
        public int Compare(Object x, Object y)
        {
            // Both arguments must be contentTreeNode instances, because the as casts give null for
            // anything else.
            contentTreeNode nodeX = x as contentTreeNode;
            contentTreeNode nodeY = y as contentTreeNode;

            if (nodeX.NodeType == nodeY.NodeType)
            {
                return string.Compare(nodeX.Text, nodeY.Text);
            }
            else
            {
                // When the types differ, a folder x sorts ahead of y, and any other x sorts after
                // y.
                if (nodeX.NodeType == nodeType.NT_FOLDER)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }
    }

    public class contentTreeNode : TreeNode
    {
        private String m_fullFilePath;
        private String m_projectRelativePath;
        private bool m_internal;
        private long m_size;
        private int m_buildInclusions;
        private nodeType m_type;
        private Project m_contentProject;
        private IBranch m_branch;

        public contentTreeNode()
            : base()
        {
            m_type = nodeType.NT_FOLDER;
            m_contentProject = null;
            m_size = 0L;
            m_buildInclusions = 0;
            m_projectRelativePath = string.Empty;
            m_internal = true;
            m_branch = null;

            // Enum.GetValues returns every declared Platform value, so a new node starts out
            // included for all platforms.
            Platform[] platforms = ((Platform[])Enum.GetValues(typeof(Platform)));

            foreach (Platform platform in platforms)
            {
                addBuildInclusion(platform);
            }
        }

        /// <summary>
        /// Returns null until FullFilePath has been assigned.
        /// </summary>
        public override string ToString()
        {
            return m_fullFilePath;
        }

        /// <summary>
        /// Flips the project's in-build flag, not this node's platform mask. It does nothing when
        /// no project is attached.
        /// </summary>
        public void toggleBuildStatus()
        {
            if(m_contentProject != null)
            {
                m_contentProject.setIsInBuild(!m_contentProject.getIsInBuild());
            }
        }

        private void addBuildInclusion(Platform flag)
        {
            ContentStar.BuildManager.addBuildInclusion(ref m_buildInclusions, (int)flag);
        }

        public bool isIncludedInBuild(Platform flag)
        {
            return ContentStar.BuildManager.isIncludedInBuild(m_buildInclusions, (int)flag);
        }
        
        private void decipherBuildInclusions()
        {
            // Starts from an empty mask, which stays empty if either the project or the branch is
            // missing.
            m_buildInclusions = 0;

            if (m_contentProject != null && m_branch != null)
            {
                // Adding a trailing separator lets a path that ends in a platform directory name
                // still match the separator-wrapped subDir below.
                string pathLower = (m_fullFilePath.ToLower()) + System.IO.Path.DirectorySeparatorChar;

                List<IBranch> validBranches = m_contentProject.getValidBranches();

                // The node's own branch targets set the default inclusions.
                foreach (KeyValuePair<Platform, ITarget> target in m_branch.Targets)
                {
                    addBuildInclusion(target.Key);
                }
                
                foreach( IBranch branch in validBranches)
                {
                    foreach (KeyValuePair<Platform, ITarget> target in branch.Targets)
                    {
                        string subDir = System.IO.Path.DirectorySeparatorChar +
                                        ContentStar.BuildManager.GetDirectoryPlatformName(target.Key).ToLower() + System.IO.Path.DirectorySeparatorChar;

                        // A platform directory anywhere in the path replaces the defaults with
                        // that single platform. If several directories match across the valid
                        // branches, the last match checked wins.
                        if (pathLower.Contains(subDir))
                        {
                            m_buildInclusions = 0;
                            addBuildInclusion(target.Key);
                        }
                    }
                }
            }
        }

        public void determineInternal()
        {
            // The node counts as internal when its path contains the Build string of any valid
            // branch. It is false when there is no project.
            m_internal = false;
            if (ContentProject != null)
            {
                foreach (IBranch branch in ContentProject.getValidBranches())
                {
                    m_internal |= m_fullFilePath.Contains(branch.Build);                    
                }
            }
        }

        public void extractProjectRelativePath()
        {
            m_projectRelativePath = string.Empty;
            if (m_contentProject != null)
            {
                contentTreeNode currentNode = this;
                // Walks up from this node and puts "\" + Text in front of the path at each step.
                // It stops before a project or branch root, or at the top of the tree. For
                // example, root > "art" > "tex.dds" gives "\art\tex.dds". Every parent on the way
                // must be a contentTreeNode for the cast to work.
                while (currentNode != null && currentNode.NodeType != nodeType.NT_PROJECT_ROOT && currentNode.NodeType != nodeType.NT_BRANCH_ROOT)
                {
                    m_projectRelativePath = "\\" + currentNode.Text + m_projectRelativePath;
                    currentNode = (contentTreeNode)currentNode.Parent;
                }
            }
        }

        public String ProjectRelativeFilePath
        {
            get { return m_projectRelativePath; }
        }
        
        public bool Internal
        {
            get { return m_internal; }
            set { m_internal = value; }
        }

        public String getIncludedBuildsText()
        {
            // index counts the names added so far, so every name after the first gets a "// "
            // prefix. PS3 plus Win64 gives "PS3 // x64 ". The order is fixed, and the result is
            // empty when no platform is included.
            int index = 0;
            string includedBuilds = string.Empty;
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.Xbox360))
            {
                includedBuilds += ((index > 0) ? "// XBOX " : "XBOX ");
                index++;
            }
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.PS3))
            {
                includedBuilds += ((index > 0) ? "// PS3 " : "PS3 ");
                index++;
            }
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.Win32))
            {
                includedBuilds += ((index > 0) ? "// x86 " : "x86 ");
                index++;
            }
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.Win64))
            {
                includedBuilds += ((index > 0) ? "// x64 " : "x64 ");
                index++;
            }
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.XboxOne))
            {
                includedBuilds += ((index > 0) ? "// XBOXONE " : "XBOXONE ");
                index++;
            }
            if (isIncludedInBuild(LORVIVIO.Platform.Platform.PS4))
            {
                includedBuilds += ((index > 0) ? "// PS4 " : "PS4 ");
                index++;
            }
            return includedBuilds;
        }

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Project ContentProject
        {
            get { return m_contentProject; }
            set { m_contentProject = value; }
        }

        public IBranch Branch
        {
            get { return m_branch; }
            set { m_branch = value; }
        }

        /// <summary>
        /// Sets the project's in-build flag, and is ignored when no project is attached.
        /// </summary>
        public void setBuildStatus(bool value)
        {
            if (m_contentProject != null)
            {
                m_contentProject.setIsInBuild(value);
            }
        }

        public nodeType NodeType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public String FullFilePath
        {
            get { return m_fullFilePath; }
            set 
            { 
                // The path is stored before the mask is rebuilt, because decipherBuildInclusions
                // reads m_fullFilePath.
                m_fullFilePath = value; 
                decipherBuildInclusions();
            }
        }
    }
}
