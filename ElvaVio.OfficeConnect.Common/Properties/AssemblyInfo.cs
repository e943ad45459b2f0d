using System.Runtime.CompilerServices;

// The tests build ConfigurationInfo and ConnectionConfiguration from their own sources.
[assembly: InternalsVisibleTo("Shared.Tests")]
