/*
 * Drives the iiq2jpg program through its real entry point and captures both output streams. It
 * feeds lines of the form "source destination" on standard input. Each test gets its own temporary
 * directory of generated input files, which Dispose removes. The tests pin three behaviours: lines
 * are converted until quit, a file that fails to convert is reported and skipped, and a malformed
 * line stops the program.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class Iiq2JpgTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("iiq2jpg").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    private string Iiq(string name, int size)
    {
        var bytes = new byte[size];
        // The size doubles as the random seed, so a given size always produces the same bytes.
        new Random(size).NextBytes(bytes);
        File.WriteAllBytes(PathOf(name), bytes);
        return PathOf(name);
    }

    // Runs the program's Main with the given standard input; answers what it wrote to standard output and error.
    private static (string Out, string Err) Run(string input)
    {
        TextReader inBefore = Console.In;
        TextWriter outBefore = Console.Out, errBefore = Console.Error;
        var output = new StringWriter();
        var error = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            Console.SetError(error);
            // Main is invoked with no arguments, and the console streams are restored in finally
            // even if it throws.
            Assembly.Load("iiq2jpg").EntryPoint!.Invoke(null, [Array.Empty<string>()]);
        }
        finally
        {
            Console.SetIn(inBefore);
            Console.SetOut(outBefore);
            Console.SetError(errBefore);
        }
        return (output.ToString(), error.ToString());
    }

    [Fact]
    public void ConvertsEachLineToAJpegUntilQuit()
    {
        string src = Iiq("frame.IIQ", 3000), dst = PathOf("frame.jpg"), later = PathOf("later.jpg");

        (string output, string error) = Run($"{src} {dst}\nquit\n{src} {later}\n");

        // The upper-case .IIQ extension is accepted, and success goes to standard output. The line
        // after quit names a valid file, so the absence of later.jpg shows that quit ends reading.
        Assert.Equal($"OK: {src}{Environment.NewLine}", output);
        Assert.Equal("", error);
        byte[] jpeg = File.ReadAllBytes(dst);
        // Checks the bytes a JPEG stream opens and closes with, rather than decoding the image.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg[..3]);
        Assert.Equal(new byte[] { 0xFF, 0xD9 }, jpeg[^2..]);
        Assert.False(File.Exists(later));
    }

    [Fact]
    public void AnImageItCannotConvertIsReportedAndTheNextLineIsRead()
    {
        string empty = Iiq("empty.iiq", 0), src = Iiq("frame.iiq", 500);

        (string output, string error) = Run($"{empty} {PathOf("empty.jpg")}\n{src} {PathOf("frame.jpg")}\n");

        // The zero-byte file fails with a message on standard error, yet the next line is still
        // converted.
        Assert.Equal($"Failed: {empty}{Environment.NewLine}", error);
        Assert.Equal($"OK: {src}{Environment.NewLine}", output);
    }

    [Theory]
    [InlineData("{src}", "Expected: <src-path> <dest-path>")]
    [InlineData("{dir}/frame.raw {dir}/out.jpg", "Non-IIQ source file specified: {dir}/frame.raw")]
    [InlineData("{dir}/missing.iiq {dir}/out.jpg", "File does not exist: {dir}/missing.iiq")]
    [InlineData("{src} {dir}/out.png", "Non-JPG destination file specified: {dir}/out.png")]
    public void ALineItCannotTakeStopsTheProgramWithAMessage(string line, string message)
    {
        string src = Iiq("frame.iiq", 500);
        File.WriteAllBytes(PathOf("frame.raw"), [1, 2, 3]);
        string Fill(string s) => s.Replace("{src}", src).Replace("{dir}", _dir);

        (string output, string error) = Run($"{Fill(line)}\n{src} {PathOf("next.jpg")}\n");

        // Each bad line writes its message to standard error: one token, a non-.iiq source, a
        // missing file or a non-.jpg destination. The valid line after it is never processed.
        Assert.Equal(Fill(message) + Environment.NewLine, error);
        Assert.Equal("", output);
        Assert.False(File.Exists(PathOf("next.jpg")));
    }
}
