// Upgrades a company file (a SQLite file, through the SQL CE stand-in):
//   dotnet run --project example -- <company file> [version]
using System;
using System.Linq;
using VALNEVIK.Huxley.DataUpgrader;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <company file> [version]");
    return 1;
}

IUpgrader upgrader = new Upgrader($"Data Source={args[0]}", DbProvider.SqlCe);
var version = args.Length > 1 ? long.Parse(args[1]) : 0;

Console.WriteLine($"Current version: {upgrader.GetCurrentDbVersion()}");
var available = upgrader.GetAvailableUpgradeVersions();
Console.WriteLine($"Available upgrades: {available.Length}, from {available.First()} to {available.Last()}");

upgrader.Upgrade(version);
Console.WriteLine($"Upgraded to version: {upgrader.GetCurrentDbVersion()}");
return 0;
