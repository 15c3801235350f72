using System.Runtime.CompilerServices;

// The program composes the maps module from its internal classes.
[assembly: InternalsVisibleTo("BRAVEBEX.App")]
