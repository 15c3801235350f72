/*
 * Holds an argument's name, description and option values, which CommandLineCMD prints in its help
 * text.
 */
using System.Collections.Generic;

namespace QSCommandLine
{
    public class CommandLineArg
    {
        public string Argument { get; set; }
        public string Description { get; set; }
        public List<string> Options { get; set; } = new();
    }
}
