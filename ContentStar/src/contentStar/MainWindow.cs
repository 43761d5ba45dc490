/*
 * Shows every DLC project of the tools config as a checkable tree, with the output pane below it.
 * When the form loads, initialise loads the definitions, the tools config, the managers and the
 * filter and exclusion files, then fills the tree. The tree goes project, then each branch whose
 * build folder exists, then that folder's subfolders and files. Checking a project root node marks
 * the project for building. The menu then writes content.xml and setup2.xml for every branch of
 * the marked projects, merging in pack files when the project has merge packs. Perforce checkout
 * comes before either file is written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ContentStar;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Platform;

namespace contentStar
{
    /// <summary>
    /// The main window: the DLC projects' files in a tree, and the output window
    /// </summary>
    public class MainWindow : Form
    {
        private const string FILE_FILTERS_FILE = "FileFilters.xml";
        private const string FILE_EXCLUSIONS_FILE = "FileExclusions.xml";
        /// <summary>
        /// This name is joined to each branch build folder and to each merge pack folder.
        /// </summary>
        private const string SETUP_XML = "setup2.xml";

        public TreeView m_projectTree;
        public OutputWindow m_outputWindow;
        private FileFilters m_fileFilters;
        private FileExclusions m_fileExclusions;

        public MainWindow()
        {
            Text = "ContentStar";
            ClientSize = new Size(900, 640);

            m_projectTree = new TreeView();
            m_projectTree.Dock = DockStyle.Fill;
            // Every node shows a check box, but projectTreeAfterCheck acts only on project root
            // nodes.
            m_projectTree.CheckBoxes = true;
            m_projectTree.ShowNodeToolTips = true;
            m_projectTree.TreeViewNodeSorter = new NodeSorter();
            m_projectTree.AfterCheck += projectTreeAfterCheck;

            m_outputWindow = new OutputWindow();
            m_outputWindow.Dock = DockStyle.Fill;

            MenuStrip menu = new MenuStrip();
            // The build runs on the UI thread, and buildBranch refreshes the pane as it goes so
            // progress shows.
            menu.Items.Add("Build checked projects", null, (sender, e) => buildCheckedProjects());

            SplitContainer splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Orientation = Orientation.Horizontal;
            // This gives the tree 400 of the 640 pixel client height at the start.
            splitContainer.SplitterDistance = 400;
            splitContainer.Panel1.Controls.Add(m_projectTree);
            splitContainer.Panel2.Controls.Add(m_outputWindow);
            Controls.Add(splitContainer);
            // The menu is added after the filled split so that docking gives the menu the top
            // strip and the split the space left over.
            Controls.Add(menu);
            MainMenuStrip = menu;

            // initialise runs on Load, after the constructor has created the output pane, so its
            // messages reach the pane.
            Load += (sender, e) => initialise();
            // This pairs with CommandPrompt.initialise in initialise.
            FormClosed += (sender, e) => CommandPrompt.shutdown();
        }

        /// <summary>
        /// Load the definitions, the tools config and the settings files, connect to Perforce and fill the project tree
        /// </summary>
        private void initialise()
        {
            // The dictionary must be set before any MetaFileLoader.read, which parses files
            // against Globals.META_DICTIONARY.
            Globals.META_DICTIONARY = new StructureDictionary();
            // The definitions are all .psc files in the definitions folder next to the executable.
            Globals.META_DICTIONARY.Load(Directory.GetFiles(Path.Combine(Application.StartupPath, "definitions"), "*.psc"));
            Globals.TOOLS_CONFIG = ConfigFactory.CreateConfig();

            // Each manager is initialised before its first read.
            GlobalFieldsManager.initialise();
            GlobalFieldsManager.readGlobalFields();
            FileTypeMappingMgr.initialise();
            FileTypeMappingMgr.readTypeMappings();
            CommandPrompt.initialise();

            // A null result falls back to an empty FileFilters, so addFolder can always call it.
            m_fileFilters = FileFilters.readFiltersFile(Path.Combine(Application.StartupPath, FILE_FILTERS_FILE)) ?? new FileFilters();
            m_fileExclusions = FileExclusions.ReadFile(Path.Combine(Application.StartupPath, FILE_EXCLUSIONS_FILE));

            // The tree is filled last because addFolder depends on m_fileFilters.
            fillProjectTree();
        }

        private void fillProjectTree()
        {
            // BeginUpdate holds back repainting while many nodes are added. Clearing the tree and
            // making new Project objects means a refill drops every project's build check.
            m_projectTree.BeginUpdate();
            m_projectTree.Nodes.Clear();
            foreach (IProject toolsProject in Globals.TOOLS_CONFIG.DLCProjects)
            {
                Project project = new Project(toolsProject);
                // A project root node has no path and no branch. Its children are only branch
                // nodes, and buildCheckedProjects relies on that.
                contentTreeNode projectNode = createNode(project.m_title, nodeType.NT_PROJECT_ROOT, null, project, null);
                foreach (IBranch branch in project.getValidBranches())
                {
                    // A branch node's path is the branch's build folder, and the walk of files
                    // starts from there.
                    contentTreeNode branchNode = createNode(branch.Name, nodeType.NT_BRANCH_ROOT, branch.Build, project, branch);
                    projectNode.Nodes.Add(branchNode);
                    addFolder(branchNode, branch.Build);
                }
                m_projectTree.Nodes.Add(projectNode);
            }
            m_projectTree.Sort();
            m_projectTree.EndUpdate();
        }

        /// <summary>
        /// Add the folder's folders and files under the node; files the filters name are left out
        /// </summary>
        private void addFolder(contentTreeNode parent, string folder)
        {
            // Subfolders are added before files, recursing to any depth. Each child takes its
            // project and branch from its parent.
            foreach (string directory in Directory.GetDirectories(folder))
            {
                contentTreeNode folderNode = createNode(Path.GetFileName(directory), nodeType.NT_FOLDER, directory, parent.ContentProject, parent.Branch);
                parent.Nodes.Add(folderNode);
                addFolder(folderNode, directory);
            }

            foreach (string file in Directory.GetFiles(folder))
            {
                // A file is left out when its name is filtered or when its root XML tag is
                // filtered. Every file is opened to read that tag.
                if (m_fileFilters.isFileNameFiltered(Path.GetFileName(file)) || m_fileFilters.isMetaTagFiltered(readRootTag(file)))
                {
                    continue;
                }

                contentTreeNode fileNode = createNode(Path.GetFileName(file), nodeType.NT_FILE, file, parent.ContentProject, parent.Branch);
                // The size is the file's length in bytes.
                fileNode.Size = new FileInfo(file).Length;
                parent.Nodes.Add(fileNode);
                fileNode.determineInternal();
                fileNode.extractProjectRelativePath();
                // The tooltip shows because ShowNodeToolTips is on.
                fileNode.ToolTipText = fileNode.getIncludedBuildsText();
            }
        }

        /// <summary>
        /// Project root nodes pass null for fullPath and branch.
        /// </summary>
        private static contentTreeNode createNode(string text, nodeType type, string fullPath, Project project, IBranch branch)
        {
            contentTreeNode node = new contentTreeNode();
            node.Text = text;
            node.NodeType = type;
            node.ContentProject = project;
            node.Branch = branch;
            node.FullFilePath = fullPath;
            return node;
        }

        /// <summary>
        /// The root element's name of an XML file; null for other files
        /// </summary>
        private static string readRootTag(string file)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    // MoveToContent skips the declaration, whitespace and comments. A file
                    // starting with "<?xml ...?><Foo>" gives "Foo", and a file whose first content
                    // is not an element gives null.
                    return (reader.MoveToContent() == XmlNodeType.Element) ? reader.Name : null;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a non-XML or locked file, gives null, so one odd file does
                // not stop the tree from filling.
                return null;
            }
        }

        /// <summary>
        /// Write content.xml and setup2.xml of each valid branch of the checked projects
        /// </summary>
        public void buildCheckedProjects()
        {
            // The mapping count is taken before building, so the mappings are saved once, and only
            // when the count changed during the build.
            int typeMappingCount = FileTypeMappingMgr.GetInstance.MappingList.Count;
            foreach (contentTreeNode projectNode in m_projectTree.Nodes)
            {
                // The flag is set from the root node's check box through setBuildStatus.
                if (projectNode.ContentProject.getIsInBuild())
                {
                    foreach (contentTreeNode branchNode in projectNode.Nodes)
                    {
                        buildBranch(projectNode.ContentProject, branchNode);
                    }
                }
            }

            if (FileTypeMappingMgr.GetInstance.MappingList.Count != typeMappingCount)
            {
                FileTypeMappingMgr.saveTypeMappings();
            }
        }

        private void buildBranch(Project project, contentTreeNode branchNode)
        {
            OutputWindow.appendOutput("Building " + project.m_title + " " + branchNode.Branch.Name, OutputWindow.MessageType.IMPORTANT, true);
            string contentPath = Path.Combine(branchNode.Branch.Build, Globals.CONTENT_XML);
            string setupPath = Path.Combine(branchNode.Branch.Build, SETUP_XML);
            IList<string> mergePacks = project.m_toolsProject.MergePacks;

            SetupXML setupXML = new SetupXML();
            setupXML.read(setupPath);
            string deviceName = setupXML.getDeviceName(project);

            ContentXML contentXML = new ContentXML();
            contentXML.read(contentPath);
            contentXML.preSerialise(project);

            List<contentTreeNode> files = new List<contentTreeNode>();
            // This collects every file node under the branch, however deep.
            collectFiles(branchNode, files);
            foreach (Platform platform in branchNode.Branch.Targets.Keys)
            {
                // Nodes excluded for each of the branch's target platforms are culled, and then
                // files excluded for every build are removed.
                m_fileExclusions.CullExcludedNodes(ref files, platform);
            }
            files.RemoveAll(file => m_fileExclusions.IsExcluded(file.FullFilePath, BuildManager.BuildType.ALL));

            if (mergePacks.Count > 0)
            {
                // Each merge pack adds its own content.xml. For example, pack folder P gives
                // P/content.xml.
                contentXML.mergeProjects(project, mergePacks.Select(pack => Path.Combine(pack, Globals.CONTENT_XML)).ToList(), files, deviceName);
            }
            else
            {
                contentXML.writeProject(project, files, deviceName);
            }

            setupXML.preSerialise(project);
            if (mergePacks.Count > 0)
            {
                // The setup merge uses the change sets the content step has just produced, so the
                // content step must come first.
                setupXML.mergeProjects(project, mergePacks.Select(pack => Path.Combine(pack, SETUP_XML)).ToList(), contentXML.getContentChangeSets(), deviceName);
            }
            else
            {
                setupXML.writeProject(project, deviceName);
            }
            setupXML.modifySetupXML(project);

            // Both files are checked out before either one is written.
            CommandPrompt.perforceCheckoutArray(new string[] { contentPath, setupPath });
            contentXML.write();
            setupXML.write();
        }

        private static void collectFiles(contentTreeNode node, List<contentTreeNode> files)
        {
            foreach (contentTreeNode child in node.Nodes)
            {
                if (child.NodeType == nodeType.NT_FILE)
                {
                    files.Add(child);
                }
                // The recursion also goes into file nodes, which have no children, so it adds
                // nothing there.
                collectFiles(child, files);
            }
        }

        private void projectTreeAfterCheck(object sender, TreeViewEventArgs e)
        {
            contentTreeNode node = e.Node as contentTreeNode;
            if (node != null && node.NodeType == nodeType.NT_PROJECT_ROOT)
            {
                // Checks on branch, folder or file nodes are ignored.
                node.setBuildStatus(node.Checked);
            }
        }
    }
}
