/*
 * Reads lines of the form "<src> <dest>" from standard input and converts each IIQ raw image to a
 * JPEG with a fixed recipe, until "quit" or end of input. Main sets up the SDK once, then
 * validates each line and passes the paths to ConvertAndWriteImage. That method loads the raw
 * image, deserializes the recipe, renders a bitmap and writes the JPEG. The outcome is reported as
 * "OK:" on stdout or "Failed:" on stderr.
 */
using P1.ImageSdk;
using System;
using System.IO;
using System.Numerics;

namespace BRAVEBEX.PostProcessing.PhaseOne_ImageSDK {
    class Program {

        /// <summary>
        /// Shared buffer, starting at 2^26 bytes (64 MiB), that AllocMem grows and hands out.
        /// </summary>
        private static byte[] _buffer = new byte[67108864];

        static void Main(string[] programArgs) {

            // The recipe is compiled into the executable as a constant.

            _theRecipe = PhaseOneRecipe.JsonStr;

            Sdk.SetSensorProfilesLocation(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SensorProfiles"));

            int cpuCount = Environment.ProcessorCount;
            // On a single-processor machine the pool thread count is left unset.
            if (cpuCount > 1) {
                Sdk.SetThreadPoolThreadCount((uint)(cpuCount - 1));
            }

            string? line;
            while ((line = Console.In.ReadLine()) != null) {

                if (line == "quit") {
                    break;
                }

                // The source path ends at its .iiq extension, so either path may hold spaces.
                int srcEnd = line.LastIndexOf(".iiq ", StringComparison.InvariantCultureIgnoreCase) + 4;
                // LastIndexOf gives -1 when ".iiq " is absent, so srcEnd is 3 and the code falls
                // back to splitting on spaces. For "a b.iiq c.jpg", srcEnd is 7, giving "a b.iiq"
                // and "c.jpg".
                string[] argv = srcEnd > 3 ? [line[..srcEnd], line[(srcEnd + 1)..]] : line.Split(' ');
                if (argv.Length < 2) {
                    Console.Error.WriteLine("Expected: <src-path> <dest-path>");
                    // A malformed line ends the whole session rather than skipping that line; the
                    // checks below do the same.
                    break;
                }

                string srcImgPath = argv[0];
                string destImgPath = argv[1];

                if (!Path.GetExtension(srcImgPath).Equals(".iiq", StringComparison.InvariantCultureIgnoreCase)) {
                    Console.Error.WriteLine("Non-IIQ source file specified: " + srcImgPath);
                    break;
                }

                if (!File.Exists(srcImgPath)) {
                    Console.Error.WriteLine("File does not exist: " + srcImgPath);
                    break;
                }

                if (!Path.GetExtension(destImgPath).Equals(".jpg", StringComparison.InvariantCultureIgnoreCase)) {
                    Console.Error.WriteLine("Non-JPG destination file specified: " + destImgPath);
                    break;
                }

                bool generateSucceeded = ConvertAndWriteImage(srcImgPath, destImgPath);

                if (!generateSucceeded) {
                    Console.Error.WriteLine("Failed: " + srcImgPath);
                }
                else {
                    Console.Out.WriteLine("OK: " + srcImgPath);
                }
            }

            // Done - release the buffer.
            _buffer = [];
        }

        static bool ConvertAndWriteImage(string srcFilePath, string destFilePath) {

            bool rc = false;

            try {
                RawImage img = new(srcFilePath);

                // The recipe is deserialized again for every image, so each conversion starts from
                // the same configuration.
                ConvertConfig? cfg = ConvertConfig.Deserialize(_theRecipe);
                if (cfg != null) {

                    IBitmapImage bm = cfg.ApplyTo(img);
                    if (bm != null) {
                        var jpegJob = new JpegConfig();
                        jpegJob.quality = 85; // percent [1, 100]
                        jpegJob.commonConfig.includeDistortionParameters = DistortionParamType.XMP;
                        jpegJob.commonConfig.includeMetricCalibration = true;
                        jpegJob.commonConfig.overWriteOutputFocalLength = 0.0; // Don't overwrite; allow defaults.

                        if (img.WriteAsJpeg(destFilePath, bm, jpegJob)) {
                            rc = true;
                        }
                    }
                }
            }
            catch (SdkException e) {
                // SDK and other errors are written to stdout, and the method then returns false so
                // the caller also reports "Failed".
                Console.WriteLine(string.Format("Image SDK error {0} : {1}", e.Code, e.Message));
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("Output: Any other error: {0}", e.Message));
            }

            return rc;
        }

        /// <summary>
        /// Returns the shared buffer, growing it only when the request exceeds its length. A
        /// request of 70,000,000 bytes rounds up to 134,217,728.
        /// </summary>
        static byte[] AllocMem(uint requestedBytes) {
            if (requestedBytes > _buffer.Length) {
                uint rounded = BitOperations.RoundUpToPowerOf2(requestedBytes);
                // RoundUpToPowerOf2 returns 0 above 2^31, so such requests get exactly the
                // requested size.
                if (rounded != 0) {
                    Console.WriteLine("Re-allocate " + (rounded / 1024).ToString() + " KB");
                    _buffer = new byte[rounded];
                }
                else {
                    Console.WriteLine("Re-allocate " + (requestedBytes / 1024).ToString() + " KB");
                    _buffer = new byte[requestedBytes];
                }
            }

            return _buffer;
        }

        private static string _theRecipe = "";
    }
}
