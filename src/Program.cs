/*
 * Converts .bin and .tdf files with ToolScopeDataConverter. The source folder, destination folder,
 * comma-separated channel group filters and destination format come from app settings. With no
 * command-line arguments it converts every matching file at the top level of the source folder.
 * With arguments it converts only the file in args[0]. Each result, and any exception, is appended
 * to log.txt in the configured destination folder, and the folder is created first if it is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using THMUtilities;


namespace PHMDataFileGeneration
{
    public class Program
    {
        static void Main(string[] args)
        {
            // Get the settings from app settings   
            string sourceFolder = ConfigurationManager.AppSettings["SourceFolder"];
            string destinationFolder = ConfigurationManager.AppSettings["DestinationFolder"];
            string channelGroupFilter = ConfigurationManager.AppSettings["ChannelGroupFilters"];
            string destinationFormat = ConfigurationManager.AppSettings["DestinationFormat"];
            // Each comma-separated entry becomes one filter, so "A,B" gives ["A","B"]. Entries are
            // not trimmed, so "A, B" keeps the space in " B".
            List<string> channelGroupList = channelGroupFilter.Split(',').ToList();

            //Create application object
            ToolScopeDataConverter dataConverter = new ToolScopeDataConverter();

            if (args.Length == 0)
            {
                // Create the list of TDF or BIN files that we need to convert.
                try
                {
                    // The extension check is case-insensitive through ToLower, so "X.BIN" matches,
                    // and subfolders are not searched. Because the catch wraps the whole loop, an
                    // exception on one file stops every file after it.
                    var files = Directory.EnumerateFiles(sourceFolder, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(s => s.ToLower().EndsWith(".bin") || s.ToLower().EndsWith(".tdf"));

                    
                    // Execute the converter method for each file
                    foreach (var file in files)
                    {
                        // Check the result of each file conversion.  If it is success, log it.  Otherwise log the file name
                        // and error message from the conversion routine.
                        LogMessage(dataConverter.Convert(file, destinationFolder, channelGroupList, destinationFormat), file);
                    }
                }
                catch (Exception ex)
                {
                    // The folder must exist before StreamWriter can open log.txt for appending.
                    if (!Directory.Exists(destinationFolder))
                    {
                        Directory.CreateDirectory(destinationFolder);
                    }

                    using (var sw = new StreamWriter(Path.Combine(destinationFolder, "log.txt"), true))
                    {
                        sw.Write("Unable to Convert file because" + ex.Message + "\r\n");
                    }
                }
            }
            else
            {
                // This is command line call
                try
                {
                    // With one argument, output goes two levels up. For "C:\data\in\f.bin",
                    // GetDirectoryName gives "C:\data\in" and its parent "C:\data" becomes the
                    // destination.
                    var arguments = new List<string>()
                                        {
                                            args[0],
                                            args.Length == 1 ? Directory.GetParent(Path.GetDirectoryName(args[0])).FullName : args[1]
                                        };
                    // Execute the converter method for one file
                    var result = dataConverter.Convert(arguments[0], arguments[1], channelGroupList, destinationFormat);
                    LogMessage(result, args[0]);

                }
                catch (Exception ex)
                {
                    if (!Directory.Exists(destinationFolder))
                    {
                        Directory.CreateDirectory(destinationFolder);
                    }

                    using (var sw = new StreamWriter(Path.Combine(destinationFolder, "log.txt"), true))
                    {
                        sw.Write("Unable to Convert file:" + args[0] + " - " + ex.Message + "\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Appends one line per conversion outcome to log.txt, opening and closing the file on each
        /// call.
        /// </summary>
        public static void LogMessage(string result, string fileName)
        {
            // The log always goes to the configured folder, even when command-line output went
            // elsewhere.
            string destinationFolder = ConfigurationManager.AppSettings["DestinationFolder"];

            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // Only the exact string "Success" counts as success. Any other string is logged as the
            // error text.
            if (result != "Success")
            {
                using (var sw = new StreamWriter(Path.Combine(destinationFolder, "log.txt"), true))
                {
                    sw.Write("Unable to Convert file:" + fileName + " - " + result + "\r\n");
                }
            }
            else
            {
                using (var sw = new StreamWriter(Path.Combine(destinationFolder, "log.txt"), true))
                {
                    sw.Write("Successfully Converted file:" + fileName + "\r\n");
                }
            }
        }
    }
}
