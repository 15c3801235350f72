using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;

namespace QSCommandLine
{
    /// <summary>
    /// Extend a WPF Application with this object to add support for headless operation.
    /// </summary>
    public class HeadlessApplication : System.Windows.Application
    {
        /// <summary>
        /// Can be set to a function to be called when the application is started in headless mode (There will be no visible window served).
        /// </summary>
        public Action? HeadlessStart;

        /// <summary>
        /// Can be set to a function to be called when the application is started in regular GUI (Graphic User Interface) mode.
        /// </summary>
        public Action? GuiStart;

        /// <summary>
        /// Console_HELP searches this list by exact, case-sensitive Command name.
        /// </summary>
        protected List<CommandLineCMD> AvailableCommands { get; set; } = new();

        /// <summary>
        /// Passing -1 to AttachConsole selects the console of the process that launched this one.
        /// </summary>
        protected const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        protected static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern int FreeConsole();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A parse failure only writes a message. Startup still continues in the mode the
            // parser reports.
            if (!CommandLineTool.ParseCommandLineArguments(e.Args))
            {
                Console.WriteLine("Error on parsing command line arguments");
            }

            if (CommandLineTool.IsHeadless)
            {
                // Attach to the parent console.
                AttachConsole(ATTACH_PARENT_PROCESS);

                // HeadlessStart runs whether or not a parent console could be attached.
                HeadlessStart?.Invoke();
            }
            else
            {
                GuiStart?.Invoke();
            }
        }

        /// <summary>
        /// Detaches from the console before Shutdown ends the WPF application.
        /// </summary>
        protected void CloseConsole()
        {
            FreeConsole();

            Shutdown();
        }

        protected virtual void RegisterCommands()
        {
        }

        /// <summary>
        /// An empty cmd lists every command. Otherwise cmd is matched without its leading dashes,
        /// so "copy" finds the entry shown as "--copy".
        /// </summary>
        protected string Console_HELP(string cmd = "")
        {
            string output = "";

            if (cmd != "")
            {
                var command = AvailableCommands.Where(x => x.Command == cmd).FirstOrDefault();

                if (command != null)
                {
                    output = command.Generate_HELP_Menu();
                }
                else
                {
                    output = $"Command --{cmd} not found";
                }
            }
            else
            {
                output += "\n----- HELP MENU -----\n";
                foreach (var item in AvailableCommands)
                {
                    output += item.Generate_HELP_Menu();
                }
                output += "\n----------------------\n";
            }

            return output;
        }

        /// <summary>
        /// Writes one "key: value" line per parsed argument between header and footer rules.
        /// </summary>
        protected string InputArgsSummary()
        {
            string output = "\n----- INPUT ARGUMENTS -----\n";

            foreach (var arg in CommandLineTool.CommandLineArguments)
            {
                output = output + arg.Key + ": " + arg.Value + "\n";
            }
            output += "----------------------\n";

            return output;
        }
    }
}
