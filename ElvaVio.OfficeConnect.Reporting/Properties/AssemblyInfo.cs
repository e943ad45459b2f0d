using System.Runtime.CompilerServices;

// The tests gather task results into UpgradeResults as the upgrader does.
[assembly: InternalsVisibleTo("Upgrade.Tests")]
