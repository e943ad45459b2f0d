using System.Runtime.CompilerServices;

// The data access part (023) rebuilds responses from its caches through the internal setters.
[assembly: InternalsVisibleTo("ElvaVio.Planning.DataAccess")]
