using System;
using System.Globalization;
using Teltarel.ZoneInfo;

// Prints the local time in a few zones for the UTC time given as "yyyy-MM-dd HH:mm".
DateTime utc = DateTime.SpecifyKind(DateTime.ParseExact(string.Join(" ", args), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), DateTimeKind.Utc);
Console.WriteLine($"Europe/Rome                {Zones.Europe.Rome.ToLocalTime(utc, false):yyyy-MM-dd HH:mm}");
Console.WriteLine($"America/New_York           {Zones.America.New_York.ToLocalTime(utc, false):yyyy-MM-dd HH:mm}");
Console.WriteLine($"America/Argentina/Cordoba  {Zones.America.Argentina.Cordoba.ToLocalTime(utc, false):yyyy-MM-dd HH:mm}");
