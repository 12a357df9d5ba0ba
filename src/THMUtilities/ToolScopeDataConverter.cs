using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Group = (string Name, System.Collections.Generic.List<string[]> Rows);

namespace THMUtilities
{
    /// <summary>
    /// Converts one .tdf or .bin data file into one csv or txt file per chosen channel group.
    /// </summary>
    public class ToolScopeDataConverter
    {
        /// <summary>
        /// Writes each group of sourceFile named in channelGroupFilters into destinationFolder.
        /// Returns "Success", or else the reason.
        /// </summary>
        public string Convert(string sourceFile, string destinationFolder, List<string> channelGroupFilters, string destinationFormat)
        {
            string separator = destinationFormat == "csv" ? "," : destinationFormat == "txt" ? "\t" : null;
            if (separator == null)
            {
                return "Unsupported destination format " + destinationFormat;
            }

            // A bad file returns its reason instead of throwing, so the folder run goes on with
            // the next file.
            try
            {
                var groups = sourceFile.ToLower().EndsWith(".bin") ? ReadBin(sourceFile) : ReadTdf(sourceFile);
                var keptGroups = groups.Where(g => channelGroupFilters.Contains(g.Name)).ToList();
                if (keptGroups.Count == 0)
                {
                    return "No channel group matches ChannelGroupFilters";
                }

                Directory.CreateDirectory(destinationFolder);
                foreach (var group in keptGroups)
                {
                    string fileName = Path.GetFileNameWithoutExtension(sourceFile) + "_" + group.Name + "." + destinationFormat;
                    File.WriteAllLines(Path.Combine(destinationFolder, fileName), group.Rows.Select(row => string.Join(separator, row)));
                }
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        // Each group's first row holds its channel names, each further row one sample.
        private static List<Group> ReadTdf(string sourceFile)
        {
            var groups = new List<Group>();
            foreach (string line in File.ReadLines(sourceFile).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    groups.Add((line.Substring(1, line.Length - 2), new List<string[]>()));
                }
                else if (groups.Count == 0)
                {
                    throw new InvalidDataException("Sample line before any channel group");
                }
                else
                {
                    groups[groups.Count - 1].Rows.Add(line.Split('\t'));
                }
            }
            return groups;
        }

        // Groups follow one another to the end of the file, as BinaryWriter wrote them.
        private static List<Group> ReadBin(string sourceFile)
        {
            var groups = new List<Group>();
            using (var reader = new BinaryReader(File.OpenRead(sourceFile)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var group = (Name: reader.ReadString(), Rows: new List<string[]>());
                    var channels = Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadString()).ToArray();
                    group.Rows.Add(channels);
                    int sampleCount = reader.ReadInt32();
                    for (int s = 0; s < sampleCount; s++)
                    {
                        group.Rows.Add(channels.Select(c => reader.ReadDouble().ToString(CultureInfo.InvariantCulture)).ToArray());
                    }
                    groups.Add(group);
                }
            }
            return groups;
        }
    }
}
