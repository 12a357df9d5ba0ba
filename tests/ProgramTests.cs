/*
 * These tests start the built PHMDataFileGeneration program as a separate dotnet process in
 * temporary folders, then check the csv files and log.txt it leaves behind. They also call
 * ToolScopeDataConverter.Convert directly to check the reason string it returns for each kind of
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using THMUtilities;
using Xunit;

namespace PHMDataFileGeneration.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Holds two groups, Spindle and Coolant; ReadTdf skips the blank line between them.
        /// </summary>
        private const string Tdf = "[Spindle]\nPower\tTorque\n1.5\t20\n\n[Coolant]\nFlow\n3\n";

        // A group that the filter drops comes first, so the kept one is read after it.
        private static void WriteBin(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Through dynamic, each value picks the Write overload for its runtime type
                // (string, int or double). The result is Coolant with 0 channels and 0 samples,
                // then Feed with 1 channel, Rate, and 2 samples, 0.5 and -2.0.
                foreach (dynamic value in new object[] { "Coolant", 0, 0, "Feed", 1, "Rate", 2, 0.5, -2.0 })
                {
                    writer.Write(value);
                }
            }
        }

        // Starts the built program as a user does, from the given folder.
        private static void Run(string folder, params string[] args)
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "PHMDataFileGeneration.dll");
            // WaitForExit blocks until the program ends, so the asserts only read finished output.
            Process.Start(new ProcessStartInfo("dotnet", args.Prepend(dll)) { WorkingDirectory = folder }).WaitForExit();
        }

        [Fact]
        public void FolderRunConvertsEachDataFileAndLogsIt()
        {
            // Paths hold a colon, as on Windows.
            string folder = Directory.CreateTempSubdirectory("C:").FullName;
            string source = Directory.CreateDirectory(Path.Combine(folder, "Source")).FullName;
            File.WriteAllText(Path.Combine(source, "run1.tdf"), Tdf);
            WriteBin(Path.Combine(source, "run2.BIN"));
            // notes.txt holds valid group data, but the expected file count shows that no output
            // is written for it.
            File.WriteAllText(Path.Combine(source, "notes.txt"), Tdf);
            File.WriteAllText(Path.Combine(source, "run3.tdf"), Tdf);
            string destination = Path.Combine(folder, "Destination");
            // A directory with the output file's name makes the write for run3 throw, so its log
            // line carries that exception message.
            string taken = Directory.CreateDirectory(Path.Combine(destination, "run3_Spindle.csv")).FullName;

            Run(folder);

            Assert.Equal(new[] { "Power,Torque", "1.5,20" }, File.ReadAllLines(Path.Combine(destination, "run1_Spindle.csv")));
            Assert.Equal(new[] { "Rate", "0.5", "-2" }, File.ReadAllLines(Path.Combine(destination, "run2_Feed.csv")));
            // Directory.GetFiles counts only files, so the three are run1_Spindle.csv,
            // run2_Feed.csv and log.txt; the run3_Spindle.csv directory is not counted.
            Assert.Equal(3, Directory.GetFiles(destination).Length);
            Assert.Equal(new[] { "Successfully Converted file:Source/run1.tdf", "Successfully Converted file:Source/run2.BIN",
                "Unable to Convert file:Source/run3.tdf - Access to the path '" + taken + "' is denied." },
                File.ReadAllLines(Path.Combine(destination, "log.txt")).Order());
        }

        [Fact]
        public void OneFileRunWritesBesideTheFilesFolderAndLogsFailures()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string input = Directory.CreateDirectory(Path.Combine(folder, "in")).FullName;
            string good = Path.Combine(input, "run1.tdf");
            string bad = Path.Combine(input, "run2.tdf");
            File.WriteAllText(good, Tdf);
            File.WriteAllText(bad, "[Coolant]\nFlow\n3\n");

            Run(folder, good);
            // Both runs log to the same Destination/log.txt, and the second run's line is expected
            // after the first.
            Run(folder, bad);

            Assert.True(File.Exists(Path.Combine(folder, "run1_Spindle.csv")));
            Assert.Equal(new[] { "Successfully Converted file:" + good, "Unable to Convert file:" + bad + " - No channel group matches ChannelGroupFilters" },
                File.ReadAllLines(Path.Combine(folder, "Destination", "log.txt")));
        }

        [Fact]
        public void ConvertGivesReasonsForBadFormatGroupsAndFiles()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string tdf = Path.Combine(folder, "run1.tdf");
            string bin = Path.Combine(folder, "run2.bin");
            File.WriteAllText(tdf, Tdf);
            WriteBin(bin);
            // Cutting the last 4 bytes leaves only half of the -2.0 double, so ReadDouble reaches
            // the end of the stream.
            File.WriteAllBytes(bin, File.ReadAllBytes(bin)[..^4]);
            var converter = new ToolScopeDataConverter();
            var filters = new List<string> { "Spindle", "Feed" };

            // Feed is absent from the tdf and Coolant is filtered out, so only run1_Spindle.txt is
            // written.
            Assert.Equal("Success", converter.Convert(tdf, folder, filters, "txt"));
            Assert.Equal(new[] { "Power\tTorque", "1.5\t20" }, File.ReadAllLines(Path.Combine(folder, "run1_Spindle.txt")));
            Assert.Equal("Unsupported destination format xml", converter.Convert(tdf, folder, filters, "xml"));
            Assert.Equal("No channel group matches ChannelGroupFilters", converter.Convert(tdf, folder, new List<string> { "Feed" }, "csv"));
            Assert.Equal("Unable to read beyond the end of the stream.", converter.Convert(bin, folder, filters, "csv"));
            File.WriteAllText(tdf, "1.5\t20\n" + Tdf);
            Assert.Equal("Sample line before any channel group", converter.Convert(tdf, folder, filters, "csv"));
            // The three files are run1.tdf, run2.bin and run1_Spindle.txt; none of the failing
            // calls writes a file.
            Assert.Equal(3, Directory.GetFiles(folder).Length);
        }
    }
}
