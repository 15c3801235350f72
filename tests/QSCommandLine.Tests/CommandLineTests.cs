/*
 * Tests the command-line parser and the help text built from a command description. The parser
 * fills a static list of key/value pairs and a static headless flag. Parse resets both before each
 * run, because values left by an earlier test would otherwise leak into the next.
 */
using System.Collections.Generic;
using QSCommandLine;
using Xunit;

namespace QSCommandLine.Tests;

public class CommandLineTests
{
    private static List<KeyValuePair<string, string>> Parse(params string[] args)
    {
        CommandLineTool.CommandLineArguments.Clear();
        CommandLineTool.IsHeadless = false;
        // Also requires the parser to report success for every argument set used here.
        Assert.True(CommandLineTool.ParseCommandLineArguments(args));
        return CommandLineTool.CommandLineArguments;
    }

    [Fact]
    public void ParsesValuesFlagsAndHeadless()
    {
        // Only the first = splits the key from the value, so the URL keeps its own = sign. A bare
        // flag such as --headless gets an empty value and also sets IsHeadless.
        var parsed = Parse("--help=export", "--headless", "--url=http://h/?a=b");

        Assert.Equal(new KeyValuePair<string, string>[]
        {
            new("help", "export"),
            new("headless", ""),
            new("url", "http://h/?a=b"),
        }, parsed);
        Assert.True(CommandLineTool.IsHeadless);
    }

    [Fact]
    public void JoinsLooseTokensIntoTheOpenValueAndStaysGuiWithoutHeadless()
    {
        // A token without -- is appended to the open value with a space, so --name=a followed by b
        // gives "a b".
        var parsed = Parse("--name=a", "b", "--verbose");

        Assert.Equal(new KeyValuePair<string, string>[] { new("name", "a b"), new("verbose", "") }, parsed);
        Assert.False(CommandLineTool.IsHeadless);
    }

    [Fact]
    public void HelpMenuListsArgumentsOptionsAndExample()
    {
        var cmd = new CommandLineCMD
        {
            Command = "export",
            Description = "Exports a map",
            Example = "--export=area,zoom",
            Arguments =
            {
                new CommandLineArg { Argument = "area", Description = "The area" },
                new CommandLineArg { Argument = "zoom", Description = "Zoom level", Options = { "low", "high" } },
            },
        };

        // An option list appears between the argument name and its description. The EXAMPLE and
        // ARGUMENTS sections are left out when empty, as the next test shows.
        Assert.Equal(
            "\nNAME\nexport - Exports a map\n\nSYNOPSIS\n--export=area,zoom\n\nDESCRIPTION\nExports a map\n" +
            "\nEXAMPLE\n--export=area,zoom\n\nARGUMENTS\narea - The area\nzoom - OPTIONS: low, high - Zoom level\n",
            cmd.Generate_HELP_Menu());
    }

    [Fact]
    public void HelpMenuWithoutArgumentsOrExampleShowsTheBareCommand()
    {
        var cmd = new CommandLineCMD { Command = "headless", Description = "Runs without a window" };

        Assert.Equal(
            "\nNAME\nheadless - Runs without a window\n\nSYNOPSIS\n--headless\n\nDESCRIPTION\nRuns without a window\n",
            cmd.Generate_HELP_Menu());
    }
}
