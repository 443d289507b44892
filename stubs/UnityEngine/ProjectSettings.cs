// Stand-in for the engine's project settings: the layer and tag names read from the project's
// ProjectSettings/TagManager.asset, which ships in the engine's format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity exposes no such class; here it exists only to serve the layer and tag names to the
    /// other stubs.
    /// </summary>
    internal static class ProjectSettings
    {
        private static readonly string[] BuiltInTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        private static string[] _layers;
        private static HashSet<string> _tags;

        /// <summary>32 names; an unnamed layer is null.</summary>
        public static string[] Layers { get { Load(); return _layers; } }
        public static HashSet<string> Tags { get { Load(); return _tags; } }

        private static void Load()
        {
            if (_layers != null) return;
            _layers = new string[32];
            _tags = new HashSet<string>(BuiltInTags);
            string section = null;
            int layer = 0;
            foreach (var line in File.ReadAllLines(FindFile()))
            {
                if (line.StartsWith("  ") && !line.StartsWith("  -") && line.TrimEnd().EndsWith(":")) section = line.Trim().TrimEnd(':');
                else if (line.StartsWith("  - "))
                {
                    string value = line.Substring(4).Trim();
                    if (section == "tags") _tags.Add(value);
                    else if (section == "layers" && layer < 32) _layers[layer++] = value.Length > 0 ? value : null;
                }
                else if (line.StartsWith("  -") && section == "layers" && layer < 32) layer++;
            }
        }

        private static string FindFile()
        {
            const string relative = "ProjectSettings/TagManager.asset";
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, relative);
                    if (File.Exists(path)) return path;
                }
            }
            throw new FileNotFoundException(relative);
        }
    }
}
