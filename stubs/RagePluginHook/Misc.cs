// Stand-in for RAGE Plugin Hook: relationships, controller buttons, the plugin attribute and the INI reader (not the real SDK).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Rage.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Description { get; set; }
        public string Author { get; set; }
    }
}

namespace Rage
{
    public enum Relationship { Companion = 0, Respect = 1, Like = 2, Neutral = 3, Dislike = 4, Hate = 5, Pedestrians = 255 }

    public struct RelationshipGroup
    {
        public RelationshipGroup(string name) { Name = name?.ToUpperInvariant(); }
        public string Name { get; }
        public uint Hash => Game.GetHashKey(Name ?? "");
        public static implicit operator RelationshipGroup(string name) => new RelationshipGroup(name);
        public static bool operator ==(RelationshipGroup a, RelationshipGroup b) => a.Name == b.Name;
        public static bool operator !=(RelationshipGroup a, RelationshipGroup b) => a.Name != b.Name;
        public override bool Equals(object o) => o is RelationshipGroup g && g == this;
        public override int GetHashCode() => (int)Hash;
        public override string ToString() => Name;
    }

    public enum ControllerButtons { None, DPadUp, DPadDown, DPadLeft, DPadRight, Start, Back, LeftThumb, RightThumb, LeftShoulder, RightShoulder, A, B, X, Y }

    // A real INI file: [section], key=value (keys may contain spaces), ';' and '#' comment lines. Reads fall back to their default.
    public class InitializationFile
    {
        public InitializationFile(string path) { FileName = path; }
        public string FileName { get; }
        public bool Exists() => File.Exists(FileName);

        public void Create()
        {
            if (Exists()) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FileName, "");
        }

        Dictionary<string, Dictionary<string, string>> Parse()
        {
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (!Exists()) return result;
            var section = result[""] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in File.ReadAllLines(FileName))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    if (!result.TryGetValue(name, out section)) result[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0) section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return result;
        }

        bool TryRead(string section, string key, out string value)
        {
            value = null;
            return Parse().TryGetValue(section ?? "", out var s) && s.TryGetValue(key, out value);
        }

        public string ReadString(string section, string key, string defaultValue = "")
            => TryRead(section, key, out var v) ? v : defaultValue;

        public int ReadInt32(string section, string key, int defaultValue = 0)
            => TryRead(section, key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;

        public T ReadEnum<T>(string section, string key, T defaultValue) where T : struct
            => TryRead(section, key, out var v) && Enum.TryParse(v, true, out T r) && (Enum.IsDefined(typeof(T), r) || v.Contains(",")) ? r : defaultValue;
    }
}
