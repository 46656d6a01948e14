using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CommandLine;
using WaveformDataGenerator.Logic;
using WaveformDataGenerator.Logic.Models;

namespace WaveformDataGenerator.Console
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Parser.Default.ParseArguments<Options>(args)
                   .WithParsed(RunOptionsAndReturnExitCode)
                   .WithNotParsed(HandleParseError);
        }

        private static void HandleParseError(IEnumerable<CommandLine.Error> errors)
        {
            System.Console.WriteLine("Error while processing passed options. Errors:");

            foreach (var error in errors)
                System.Console.WriteLine(error.ToString());

            Environment.Exit(1);
        }

        /// <summary>
        /// Binary-serializes the object, zips it into a single "data" entry, and returns the zip as
        /// Base64 text.
        /// </summary>
        private static string Serialize(object serializeObject)
        {
            //Create memory stream to serialize and direct output to.
            MemoryStream serializationOutput = new MemoryStream();

            //Serialize to memory stream using a binary formatter.
            BinaryFormatter serializationFormatter = new BinaryFormatter();
            serializationFormatter.Serialize(serializationOutput, serializeObject);

            //Seek to beginning of output stream.
            serializationOutput.Seek(0, SeekOrigin.Begin);

            //Zip serialized data to compress it to smaler size.
            byte[] result;
            using (MemoryStream zippedStream = new MemoryStream())
            {
                // leaveOpen is true so zippedStream survives disposing the archive; the archive
                // must be disposed before ToArray, or the central directory is not written and the
                // bytes are not a readable zip.
                using (ZipArchive archive = new ZipArchive(zippedStream, ZipArchiveMode.Create, true))
                {
                    ZipArchiveEntry serializedDataArchiveEntry =
                        archive.CreateEntry("data", CompressionLevel.Fastest);

                    using (Stream serializedDataStream = serializedDataArchiveEntry.Open())
                    {
                        serializationOutput.CopyTo(serializedDataStream);
                    }
                }

                serializationOutput.Dispose();

                //Convert to byte array and return as a string.
                result = zippedStream.ToArray();
            }

            // Base64 turns the zip bytes into text so they can be written through a StreamWriter;
            // it grows the size by about a third, e.g. 300 bytes become 400 characters.
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Reverses Serialize; returns null when there is no matching entry or the payload is not
        /// WaveformData.
        /// </summary>
        private static WaveformData Deserialize(string data)
        {
            //WaveformData will be the resulting object upon successful deserialization.
            WaveformData result = null;

            //First add string data to memory stream for deserialization.
            var zippedStream = new MemoryStream(Convert.FromBase64String(data));
            Stream serializedData = new MemoryStream();

            ZipArchive archive = new ZipArchive(zippedStream);

            if (archive != null && archive.Entries != null)
            { 
                // Picks the first entry whose name contains "data", matching the entry name
                // written by Serialize.
                var dataEntry = archive.Entries.ToList().Find(f => f.Name.Contains("data"));

                if (dataEntry != null)
                {
                    var dataStream = dataEntry.Open();

                    //Deserialize data from memory stream
                    var deserializationFormatter = new BinaryFormatter();

                    // The entry stream is copied into a seekable memory stream and rewound before
                    // deserializing.
                    dataStream.CopyTo(serializedData);
                    serializedData.Seek(0, SeekOrigin.Begin);

                    // The "as" cast yields null instead of throwing when the payload is another
                    // type.
                    result = deserializationFormatter.Deserialize(serializedData) as WaveformData;
                }
            }

            serializedData.Dispose();
            archive.Dispose();

            //Return WaveformData object or null based on success or failure.
            return result;
        }

        private static void RunOptionsAndReturnExitCode(Options opts)
        {
            var appLocation = AppDomain.CurrentDomain.BaseDirectory;

            // Without an output directory, files go next to the executable.
            var outputLocation = opts.OutputDirectory ?? appLocation;

            var dataFileName = opts.DataOutputFileName ?? "data.dat";

            if(!dataFileName.EndsWith(".dat"))
                dataFileName += ".dat";

            WaveFormRenderer renderer = new WaveFormRenderer();

            try
            {
                //Check if input file exists.
                if (!File.Exists(opts.InputFileLocation))
                {
                    System.Console.WriteLine("Input file does not exist.");
                    // Exit codes: 1 for bad input or options, 2 for any exception during
                    // processing, 0 on success.
                    Environment.Exit(1);
                }

                //Generate data for each channel with the specified amount of peaks per second.
                var generatedWaveformData = renderer.GenerateWaveformData(opts.InputFileLocation,
                    opts.PeaksPerSecond);

                //Render image of waveform if flag is set.
                if (opts.RenderImages)
                {
                    //Keep track of the counter to save the file per channel.
                    var counter = 0;
                    foreach (var channel in generatedWaveformData.Channels)
                    {
                        //Render image using the optional width specified.
                        using (var img = renderer.RenderImage(channel.Peaks.ToArray(), opts.ImageWidth))
                        {
                            // One PNG per channel, numbered from 0 in channel order; existing files
                            // with the same name are overwritten.
                            var fileName = Path.Combine(outputLocation, $"channel-{counter}.png");
                            img.Save(fileName, ImageFormat.Png);
                        }

                        System.Console.WriteLine($"Rendered image for channel {counter}.");

                        counter++;
                    }
                }

                //Save data to data file.
                using (var outputStream = new StreamWriter(Path.Combine(outputLocation, dataFileName)))
                {
                    // WriteLine appends a line terminator after the Base64 text.
                    outputStream.WriteLine(Serialize(generatedWaveformData));
                }

                System.Console.WriteLine("Generated data for each channel.");

                // Environment.Exit ends the process here, so nothing after the try block runs on
                // success.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                Environment.Exit(2);
            }
        }
    }
}
