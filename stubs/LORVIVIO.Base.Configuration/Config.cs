// Stand-in for the maker's LORVIVIO.Base.Configuration library (not available here): the tools config,
// read from one plain XML file whose path the LORVIVIO_TOOLS_CONFIG environment variable gives:
//   <ToolsConfig>
//     <Project name="game"><Perforce user="builder" store="p4store" /></Project>
//     <DLCProject name="mpSample" subPackCount="1">
//       <Branch name="dev" build="mpSample/build/dev"><Target platform="Win64" /></Branch>
//       <Merge path="mpEarlier/build/dev" />
//     </DLCProject>
//   </ToolsConfig>
// Paths are relative to the config file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration
{
    /// <summary>
    /// The tools config: the game project and its DLC projects.
    /// </summary>
    public interface IConfig
    {
        IProject Project { get; }

        IList<IProject> DLCProjects { get; }
    } // IConfig

    /// <summary>
    /// A project of the tools config.
    /// </summary>
    public interface IProject
    {
        string Name { get; }

        /// <summary>
        /// The project's branches by name.
        /// </summary>
        IDictionary<string, IBranch> Branches { get; }

        /// <summary>
        /// The number of sub packs of a DLC project.
        /// </summary>
        int SubPackCount { get; }

        /// <summary>
        /// The build folders of the earlier packs a DLC project merges.
        /// </summary>
        IList<string> MergePacks { get; }

        /// <summary>
        /// The Perforce user of the game project.
        /// </summary>
        string PerforceUser { get; }

        /// <summary>
        /// The folder of the Perforce stand-in's store.
        /// </summary>
        string PerforceStore { get; }
    } // IProject

    /// <summary>
    /// A branch of a project: its build folder and the platforms it targets.
    /// </summary>
    public interface IBranch
    {
        string Name { get; }

        string Build { get; }

        IDictionary<LORVIVIO.Platform.Platform, ITarget> Targets { get; }
    } // IBranch

    /// <summary>
    /// A platform a branch builds for.
    /// </summary>
    public interface ITarget
    {
    } // ITarget

    /// <summary>
    /// Reads the tools config.
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// The environment variable naming the config file.
        /// </summary>
        public const string CONFIG_VARIABLE = "LORVIVIO_TOOLS_CONFIG";

        /// <summary>
        /// Reads the config file that LORVIVIO_TOOLS_CONFIG names.
        /// </summary>
        public static IConfig CreateConfig()
        {
            string filename = Environment.GetEnvironmentVariable(CONFIG_VARIABLE);
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
                throw new FileNotFoundException("The tools config file that " + CONFIG_VARIABLE + " names does not exist.", filename);

            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            XElement root = XDocument.Load(filename).Root;
            return new Config
            {
                Project = ReadProject(root.Element("Project"), folder),
                DLCProjects = root.Elements("DLCProject").Select(p => ReadProject(p, folder)).ToList()
            };
        }

        private static IProject ReadProject(XElement element, string folder)
        {
            XElement perforce = element.Element("Perforce");
            return new Project
            {
                Name = (string)element.Attribute("name"),
                SubPackCount = (int?)element.Attribute("subPackCount") ?? 0,
                Branches = element.Elements("Branch").Select(b => (IBranch)new Branch
                {
                    Name = (string)b.Attribute("name"),
                    Build = Path.GetFullPath(Path.Combine(folder, (string)b.Attribute("build"))),
                    Targets = b.Elements("Target").ToDictionary(
                        t => (LORVIVIO.Platform.Platform)Enum.Parse(typeof(LORVIVIO.Platform.Platform), (string)t.Attribute("platform")), t => (ITarget)new Target())
                }).ToDictionary(b => b.Name),
                MergePacks = element.Elements("Merge").Select(m => Path.GetFullPath(Path.Combine(folder, (string)m.Attribute("path")))).ToList(),
                PerforceUser = (perforce != null) ? (string)perforce.Attribute("user") : null,
                PerforceStore = (perforce != null) ? Path.GetFullPath(Path.Combine(folder, (string)perforce.Attribute("store"))) : null
            };
        }

        private class Config : IConfig
        {
            public IProject Project { get; set; }
            public IList<IProject> DLCProjects { get; set; }
        }

        private class Project : IProject
        {
            public string Name { get; set; }
            public IDictionary<string, IBranch> Branches { get; set; }
            public int SubPackCount { get; set; }
            public IList<string> MergePacks { get; set; }
            public string PerforceUser { get; set; }
            public string PerforceStore { get; set; }
        }

        private class Branch : IBranch
        {
            public string Name { get; set; }
            public string Build { get; set; }
            public IDictionary<LORVIVIO.Platform.Platform, ITarget> Targets { get; set; }
        }

        private class Target : ITarget
        {
        }
    } // ConfigFactory
} // LORVIVIO.Base.Configuration
