/*
 * Declares the command-line options that the CommandLine parser fills from the program's
 * arguments, each bound by a short letter and a long name. None is required, so code that reads
 * them must handle values that were never set.
 */
using CommandLine;
using CommandLine.Text;

namespace WaveformDataGenerator.Console
{
    public class Options
    {
        /// <summary>
        /// Because this is not required, it can stay null when the flag is omitted.
        /// </summary>
        [Option('i', "inputFile", Required = false,
            HelpText = "The input audio file that has to be processed. Currently, all known audio types are supported.")]
        public string InputFileLocation { get; set; }

		[Option('r', "renderImages", Required = false,
            HelpText = "Render an image of the waveform per channel.")]
        public bool RenderImages { get; set; }

		[Option('o', "outputDirectory", Required = false,
            HelpText = "Output directory to save generated files to, defaults to the location of the executable.")]
        public string OutputDirectory { get; set; }

        [Option('d', "dataOutputFileName", Required = false,
            HelpText = "Filename of the resulting binary data file. Defaults to data.dat, name can be passed with or without .dat file extension.")]
        public string DataOutputFileName { get; set; }

		/// <summary>
		/// A nullable int lets an omitted width stay null, separate from an explicit value such as
		/// 0.
		/// </summary>
		[Option('w', "imageWidth", Required = false,
            HelpText =
               "The width a rendered image should have in pixels. Only applicable when renderImages flag is passed. If not passed, the image is rendered as one pixel per peak, where it will depend on the peaksPerSecond flag.")]
        public int? ImageWidth { get; set; }

		[Option('s', "peaksPerSecond", Required = false,
            HelpText =
                "The amount of peaks to calculate per second of the passed input audio file. This will determine the accuracy of the generated binary data file. Defaults to 20.")]
        public int PeaksPerSecond { get; set; } = 5;
    }
}
