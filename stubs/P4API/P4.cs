// Stand-in for Perforce's P4API client library and the Perforce server (neither available here).
// It works on a local store folder: "changelists" holds the pending changelists (number, user, description),
// "opened" the opened files (path, action, changelist) and "depot" the files already submitted, one a line,
// fields separated by tabs. It answers the commands ContentStar runs: changes -u USER -s pending,
// add -c N files and edit -c N files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace P4API
{
    /// <summary>
    /// One record of a command's answer: its fields by name.
    /// </summary>
    public class P4Record
    {
        private readonly Dictionary<string, string> m_fields;

        public P4Record(Dictionary<string, string> fields)
        {
            m_fields = fields;
        }

        public string this[string field]
        {
            get { return m_fields[field]; }
        }
    } // P4Record

    /// <summary>
    /// A pending changelist.
    /// </summary>
    public class P4PendingChangelist
    {
        public P4PendingChangelist(int number)
        {
            this.Number = number;
        }

        public int Number { get; private set; }
    } // P4PendingChangelist

    /// <summary>
    /// A connection to the store.
    /// </summary>
    public class P4 : IDisposable
    {
        private readonly string m_store;

        public P4(string user, string store)
        {
            this.User = user;
            m_store = store;
            Directory.CreateDirectory(store);
        }

        public string User { get; private set; }

        /// <summary>
        /// Runs a command; the records answer it, one a changelist or a file.
        /// </summary>
        public P4Record[] Run(string command, bool tagged, params string[] args)
        {
            List<string> files = new List<string>();
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-") && i + 1 < args.Length)
                    options[args[i]] = args[++i];
                else
                    files.Add(Path.GetFullPath(args[i]));
            }

            switch (command)
            {
                case "changes":
                    return ReadLines("changelists")
                        .Where(c => (!options.ContainsKey("-u") || c[1] == options["-u"]) && (!options.ContainsKey("-s") || options["-s"] == "pending"))
                        .OrderByDescending(c => int.Parse(c[0]))
                        .Select(c => Record("change", c[0], "user", c[1], "desc", c[2], "status", "pending")).ToArray();
                case "add":
                case "edit":
                    string change = options.ContainsKey("-c") ? options["-c"] : "default";
                    List<string[]> opened = ReadLines("opened");
                    HashSet<string> depot = new HashSet<string>(ReadLines("depot").Select(d => Path.GetFullPath(Path.Combine(m_store, d[0]))));
                    List<P4Record> records = new List<P4Record>();
                    foreach (string file in files)
                    {
                        string[] open = opened.FirstOrDefault(o => o[0] == file);
                        if (open != null)
                            records.Add(Record("clientFile", file, "message", "currently opened for " + open[1]));
                        else if (command == "add" && depot.Contains(file))
                            records.Add(Record("clientFile", file, "message", "can't add existing file"));
                        else if (command == "edit" && !depot.Contains(file))
                            records.Add(Record("clientFile", file, "message", "file(s) not on client."));
                        else
                        {
                            opened.Add(new[] { file, command, change });
                            records.Add(Record("clientFile", file, "action", command, "change", change));
                        }
                    }
                    WriteLines("opened", opened);
                    return records.ToArray();
                default:
                    throw new InvalidOperationException("The Perforce stand-in does not run " + command + ".");
            }
        }

        /// <summary>
        /// Adds a pending changelist of the user with the next number.
        /// </summary>
        public P4PendingChangelist CreatePendingChangelist(string description)
        {
            List<string[]> changelists = ReadLines("changelists");
            int number = changelists.Select(c => int.Parse(c[0])).DefaultIfEmpty(0).Max() + 1;
            changelists.Add(new[] { number.ToString(), this.User, description.Replace('\t', ' ') });
            WriteLines("changelists", changelists);
            return new P4PendingChangelist(number);
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }

        private static P4Record Record(params string[] fields)
        {
            Dictionary<string, string> record = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
                record[fields[i]] = fields[i + 1];
            return new P4Record(record);
        }

        private List<string[]> ReadLines(string name)
        {
            string filename = Path.Combine(m_store, name);
            if (!File.Exists(filename))
                return new List<string[]>();
            return File.ReadAllLines(filename).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
        }

        private void WriteLines(string name, List<string[]> lines)
        {
            File.WriteAllLines(Path.Combine(m_store, name), lines.Select(l => string.Join("\t", l)));
        }
    } // P4
} // P4API
