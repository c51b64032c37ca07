// The device's console (stands in for a phone with the app): options, then one command per line from stdin.
using System;
using VirtualFidelityCard.Device;

string folder = ".device", mac = null;
bool network = true;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--folder" && i + 1 < args.Length) folder = args[++i];
	else if (args[i] == "--mac" && i + 1 < args.Length) mac = args[++i];
	else if (args[i] == "--offline") network = false;
	else { Console.Error.WriteLine("usage: Device [--folder DIR] [--mac AA-BB-CC-DD-EE-FF] [--offline]"); return 2; }
}

using var host = new DeviceHost(folder, mac, network);
host.Start();
Console.Write(host.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
	line = line.Trim();
	if (line == "") continue;
	if (line == "quit") break;
	Console.WriteLine("> " + line);
	Console.Write(host.Execute(line));
}
return 0;
