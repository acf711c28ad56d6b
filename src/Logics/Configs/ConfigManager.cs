using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using RenroLor.Models;
using RenroLor.Models.Velrora;

namespace RenroLor.Logics.Configs
{
    /// <summary>
    /// Reads and writes the Velrora config, a Forge config file: "name {" ... "}" categories,
    /// "T:name=value" items and "T:name &lt;" ... "&gt;" lists, where T is S, B, D or I.
    /// </summary>
    public class ConfigManager
    {
        private const string MetaFileName = "velroraconfigmeta.json";

        private static readonly Regex itemPattern = new Regex("^([SBDI]):(\"?)(.+?)\\2\\s*(=|<)(.*)$");

        private readonly string velroraVersion;

        public string FileName { get { return "velrora.cfg"; } }

        public ConfigManager(string velroraVersion)
        {
            this.velroraVersion = velroraVersion;
        }

        /// <summary>
        /// The meta shipped beside the exe, or null when its Min..Max range does not hold this
        /// version.
        /// </summary>
        public VelroraConfigMeta LoadConfigMeta()
        {
            var meta = JsonConvert.DeserializeObject<VelroraConfigMeta>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MetaFileName)));
            var version = VersionBreakdown.GetVersion(velroraVersion);
            if (version.CompareTo(VersionBreakdown.GetVersion(meta.Velrora.Min)) < 0 || version.CompareTo(VersionBreakdown.GetVersion(meta.Velrora.Max)) > 0)
                return null;
            return meta;
        }

        public ForgeConfig Parse(string path)
        {
            var config = new ForgeConfig() { Lines = File.ReadAllLines(path).ToList() };
            Walk(config, null);
            return config;
        }

        /// <summary>
        /// Writes the config's lines back with each item's current values; every other line stays
        /// as it was.
        /// </summary>
        public void Save(string path, ForgeConfig config)
        {
            var output = new List<string>();
            Walk(config, output);
            File.WriteAllLines(path, output);
        }

        /// <summary>
        /// Goes through config.Lines. With no output it fills config's categories and items from
        /// the lines; with one it writes the lines there, with the items' values from config.
        /// Comment lines right before an item are its description, and nested categories are
        /// named "outer.inner".
        /// </summary>
        private void Walk(ForgeConfig config, List<string> output)
        {
            var path = new Stack<ForgeConfigCategory>();
            var comments = new List<string>();
            ForgeConfigItem list = null;
            string listIndent = null;
            foreach (var line in config.Lines)
            {
                var trimmed = line.Trim();
                if (list != null)
                {
                    if (trimmed != ">")
                    {
                        if (output == null)
                            list.ValueStrings.Add(trimmed);
                        continue;
                    }
                    if (output != null)
                        output.AddRange(list.ValueStrings.Select(v => listIndent + v));
                    list = null;
                }
                var match = itemPattern.Match(trimmed);
                if (match.Success && path.Count > 0)
                {
                    var category = path.Peek();
                    string name = match.Groups[3].Value;
                    bool isList = match.Groups[4].Value == "<";
                    ForgeConfigItem item;
                    if (output == null)
                    {
                        item = new ForgeConfigItem()
                        {
                            Name = name,
                            Type = (ForgeConfigItemType)"SBDI".IndexOf(match.Groups[1].Value),
                            IsList = isList,
                            Description = comments.Count > 0 ? string.Join(Environment.NewLine, comments) : null,
                            ValueStrings = isList ? new List<string>() : new List<string>() { match.Groups[5].Value }
                        };
                        category.Items.Add(item);
                    }
                    else
                    {
                        item = category.Items.First(i => i.Name == name);
                        output.Add(isList ? line : line.Substring(0, line.IndexOf('=') + 1) + item.ValueStrings[0]);
                    }
                    if (isList)
                    {
                        list = item;
                        listIndent = line.Substring(0, line.Length - line.TrimStart().Length) + "    ";
                    }
                    comments.Clear();
                    continue;
                }
                if (output != null)
                    output.Add(line);
                if (trimmed.StartsWith("#"))
                {
                    comments.Add(trimmed.TrimStart('#').Trim());
                    continue;
                }
                comments.Clear();
                if (trimmed.StartsWith("~CONFIG_VERSION:"))
                {
                    config.Version = trimmed.Substring("~CONFIG_VERSION:".Length).Trim();
                }
                else if (trimmed.EndsWith("{"))
                {
                    string name = trimmed.TrimEnd('{').Trim().Trim('"');
                    if (path.Count > 0)
                        name = path.Peek().Name + "." + name;
                    var category = config.Categories.FirstOrDefault(c => c.Name == name);
                    if (category == null)
                    {
                        category = new ForgeConfigCategory() { Name = name };
                        config.Categories.Add(category);
                    }
                    path.Push(category);
                }
                else if (trimmed == "}" && path.Count > 0)
                {
                    path.Pop();
                }
            }
        }
    }
}
