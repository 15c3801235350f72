/*
 * Starts the maps program on one of two paths: the constructor registers the known commands and
 * hands StartGui and StartHeadless to the base class as its start actions. The GUI path sets up
 * file logging and GDAL, then builds the MapsModule with the DEM source taken from the dem
 * argument. It shows the window and only then loads the maps, so the window is up while data
 * loads. A failure while building ends the program with exit code 1; a failure while loading only
 * warns and leaves the window open. The headless path prints the parsed arguments and the help,
 * then closes the console.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using BRAVEBEX.Definitions.General;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using QSCommandLine;

namespace BRAVEBEX.App
{
    /// <summary>The BRAVEBEX maps program: shows the maps module, or with --headless answers on the console.</summary>
    public class App : HeadlessApplication
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        private MapsModule? _maps;

        /// <summary>
        /// WPF needs the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        public App()
        {
            RegisterCommands();
            GuiStart = StartGui;
            HeadlessStart = StartHeadless;
        }

        protected override void RegisterCommands()
        {
            AvailableCommands.Add(new CommandLineCMD
            {
                Command = "headless",
                Description = "Runs without a window: prints the arguments and the help, then ends.",
                Example = "BRAVEBEX.App --headless"
            });
            AvailableCommands.Add(new CommandLineCMD
            {
                Command = "help",
                Description = "Prints the help of all commands, or of the one named.",
                Example = "BRAVEBEX.App --headless --help=dem",
                Arguments = { new CommandLineArg { Argument = "command", Description = "Command whose help is printed." } }
            });
            AvailableCommands.Add(new CommandLineCMD
            {
                Command = "dem",
                Description = "Elevation tiles the map downloads and reads (default ALOS).",
                Example = "BRAVEBEX.App --dem=SRTM",
                Arguments = { new CommandLineArg { Argument = "source", Description = "Tile data set.", Options = { "ALOS", "SRTM" } } }
            });
        }

        private void StartHeadless()
        {
            Console.WriteLine(InputArgsSummary());
            // Without a help argument the empty string is passed on.
            Console.WriteLine(Console_HELP(ArgumentOf("help") ?? ""));
            CloseConsole();
        }

        private async void StartGui()
        {
            try
            {
                ConfigureLogging();
                CustomGdalConfiguration.ConfigureGdal();

                // Compared case-insensitively, so --dem=srtm selects SRTM; no dem argument, ALOS
                // or any other value gives the ALOS provider.
                _maps = new MapsModule(useSrtm: string.Equals(ArgumentOf("dem"), "SRTM", StringComparison.OrdinalIgnoreCase));
                MainWindow = _maps.Window;
                // Saved on Closing, while the window and its map are still alive.
                _maps.Window.Closing += (_, _) => _maps.SaveLastMapPosition();
                _maps.Window.Show();
            }
            catch (Exception ex)
            {
                log.Error("Start failed", ex);
                MessageBox.Show(ex.Message, "BRAVEBEX", MessageBoxButton.OK, MessageBoxImage.Error);
                // The return keeps Init from running when _maps was never built.
                Shutdown(1);
                return;
            }

            try
            {
                await _maps.Init();
            }
            catch (Exception ex)
            {
                log.Error("Loading the maps failed", ex);
                // Shown over the main window as a warning; the window stays open with whatever
                // loaded before the failure.
                MessageBox.Show(_maps.Window, ex.Message, "BRAVEBEX", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Value of the first parsed argument with that key, or null when the key is absent.
        /// </summary>
        private static string? ArgumentOf(string command) =>
            CommandLineTool.CommandLineArguments.Where(a => a.Key == command).Select(a => a.Value).FirstOrDefault();

        // Log file: %LOCALAPPDATA%\BRAVEBEX\BRAVEBEX.log
        private static void ConfigureLogging()
        {
            // Each line holds the date, the level padded to five characters, the logger name and
            // the message.
            var layout = new PatternLayout("%date %-5level %logger - %message%newline");
            // log4net objects set up through properties take effect only after ActivateOptions.
            layout.ActivateOptions();
            var appender = new FileAppender
            {
                File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRAVEBEX", "BRAVEBEX.log"),
                AppendToFile = true,
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()!), appender);
        }
    }
}
