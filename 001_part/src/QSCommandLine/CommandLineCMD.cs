/*
 * Describes one command and renders it as plain help text. Generate_HELP_Menu builds the NAME,
 * SYNOPSIS and DESCRIPTION sections, then adds EXAMPLE and ARGUMENTS only when there is content
 * for them, joining each CommandLineArg's name, options and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QSCommandLine
{
    public class CommandLineCMD
    {
        public string Command { get; set; }
        public string Description { get; set; }
        public string Example { get; set; } = string.Empty;
        public List<CommandLineArg> Arguments { get; set; } = new();

        public string Generate_HELP_Menu()
        {
            // Each heading starts with a newline, so it sits one blank line below the previous
            // line, which already ends in its own newline.
            string output = "\nNAME\n";
            output = output + this.Command + " - " + this.Description + "\n";
            output += "\nSYNOPSIS\n";

            if (Arguments != null && Arguments.Count() > 0)
            {
                output = output + "--" + this.Command + "=";

                // The loop stops one short of the end so no trailing comma appears, and the last
                // name is added through Last() below. For Command "export" with arguments "path"
                // and "fmt" this gives "--export=path,fmt".
                for (int i = 0; i < Arguments.Count - 1; i++)
                {
                    output = output + Arguments[i].Argument + ",";
                }
                output = output + Arguments.Last().Argument + "\n";
            }
            else
            {
                output = output + "--" + this.Command + "\n";
            }


            output += "\nDESCRIPTION\n";
            output = output + this.Description + "\n";

            // Example defaults to empty, which leaves the EXAMPLE section out.
            if (this.Example != string.Empty)
            {
                output += "\nEXAMPLE\n";
                output = output + this.Example + "\n";
            }

            if (Arguments != null && Arguments.Count() > 0)
            {
                output += "\nARGUMENTS\n";
                foreach (var item in Arguments)
                {
                    if(item.Options.Count > 0)
                    {
                        string options = $"OPTIONS: ";
                        // Options are joined the same way, with ", " between them: options "csv"
                        // and "json" on argument "fmt" give the line "fmt - OPTIONS: csv, json - "
                        // followed by the description.
                        for(int i = 0; i < item.Options.Count - 1; i++)
                        {
                            options += item.Options[i] + ", ";
                        }
                        options += item.Options.Last();

                        output = output + item.Argument + " - " + options + " - " + item.Description + "\n";
                    }
                    else
                    {
                        output = output + item.Argument + " - " + item.Description + "\n";
                    }
                    
                }
            }

            return output;
        }
    }
}
