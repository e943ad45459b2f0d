using System.Runtime.CompilerServices;

// The view model tests reach the label expression checks and the resources.
[assembly: InternalsVisibleTo("ViewModels.Tests")]
