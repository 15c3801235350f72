/*
 * Turns raw process arguments into key/value pairs and records whether headless mode was
 * requested. ParseCommandLineArguments reads the tokens in order. A "--name=value" token opens a
 * pair whose value takes in the following plain tokens until the next "--" token. A bare "--name"
 * is stored at once with an empty value. The results go into a static list and flag that other
 * code reads after parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QSCommandLine
{
    /// <summary>
    /// Static command line tool that checks for command line arguments.
    /// </summary>
    public class CommandLineTool
    {
        /// <summary>
        /// Every parse call appends to this list. Nothing here clears it, so entries from earlier
        /// calls remain.
        /// </summary>
        public static List<KeyValuePair<string, string>> CommandLineArguments = new();

        public static bool IsHeadless = false;

        public static bool ParseCommandLineArguments(string[] args)
        {
            try
            {
                string currentArg;
                bool start_string = false;
                string command = string.Empty;
                string arg = string.Empty;

                for (int i = 0; i < args.Length; i++)
                {
                    currentArg = args[i];

                    if (currentArg.StartsWith("--"))
                    {
                        if (start_string)
                        {
                            CommandLineArguments.Add(new(command, arg));
                            command = string.Empty;
                            arg = string.Empty;
                        }

                        if (currentArg.Contains("="))
                        {
                            // Substring(2) drops the dashes. Split with a limit of 2 keeps any
                            // later '=' in the value, so "--a=b=c" gives key "a" and value "b=c".
                            var splitted_input = currentArg.Substring(2).Split('=', 2);
                            command = splitted_input[0];
                            arg = splitted_input[1];
                            start_string = true;
                        }
                        else
                        {
                            CommandLineArguments.Add(new(currentArg.Substring(2), string.Empty));
                            start_string = false;
                        }
                    }
                    else
                    {
                        // Plain tokens are joined with spaces, so "--file=my" followed by
                        // "doc.txt" gives key "file" and value "my doc.txt".
                        arg = arg == string.Empty ? currentArg : arg + " " + currentArg;
                    }
                }

                // A pair still open after the last token is stored only when both its key and its
                // value are non-empty.
                if (command != string.Empty && arg != string.Empty)
                {
                    CommandLineArguments.Add(new(command, arg));
                }
            }
            catch(Exception ex)
            {
                // An exception returns false before the headless check. IsHeadless stays
                // unchanged, and any pairs added before the failure stay in the list.
                Console.WriteLine($"Error parsing command line args: " + ex.Message);
                return false;
            }

            // The match is exact and case-sensitive on the key "headless". This code sets the flag
            // to true but never back to false.
            if (CommandLineArguments.Where(x => x.Key == "headless").Count() > 0)
            {
                IsHeadless = true;
            }

            return true;
        }
    }
}
