using System.Runtime.CompilerServices;

// The upgrade tasks (014) re-key report groups through the internal GroupEntities and UpdateGroupKey.
[assembly: InternalsVisibleTo("ElvaVio.OfficeConnect.Reporting.Upgrade")]
