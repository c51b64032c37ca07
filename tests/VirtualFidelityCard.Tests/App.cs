// One test's world: a fresh vendor server on a free port and a device in a fresh folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using VirtualFidelityCard.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualFidelityCard.Tests
{
	public sealed class App : IDisposable
	{
		static readonly string Root = FindRoot(AppContext.BaseDirectory);
		readonly string mac, data;
		readonly bool network;
		readonly int port;
		Process server;

		public DeviceHost Device { get; private set; }
		public string Folder { get; } = Path.Combine(Path.GetTempPath(), "vfc-test-" + Guid.NewGuid().ToString("N"));
		public string Url => "http://127.0.0.1:" + port + "/";
		public string Prefs => File.ReadAllText(Path.Combine(Folder, "shared_prefs", "vfcapp.xml"));

		// seed edits a copy of seed.json, given to the server with --data.
		public App(string mac = null, bool network = true, Action<JsonNode> seed = null)
		{
			this.mac = mac; this.network = network;
			if (seed != null)
			{
				var j = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "VendorServer", "seed.json")));
				seed(j);
				File.WriteAllText(data = Folder + ".json", j.ToJsonString());
			}
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
			StartServer();
			Environment.SetEnvironmentVariable("VFC_API_URL", Url);
			Restart();
		}

		static string FindRoot(string dir) =>
			File.Exists(Path.Combine(dir, "VirtualFidelityCard.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new InvalidOperationException("no VirtualFidelityCard.sln above the tests"));

		void StartServer()
		{
			var dll = Directory.GetFiles(Path.Combine(Root, "stubs", "VendorServer", "bin"), "VendorServer.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
			var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var a in new[] { dll, "--urls", Url.TrimEnd('/') }.Concat(data == null ? new string[0] : new[] { "--data", data })) psi.ArgumentList.Add(a);
			server = Process.Start(psi);
			server.OutputDataReceived += (s, e) => { };
			server.ErrorDataReceived += (s, e) => { };
			server.BeginOutputReadLine(); server.BeginErrorReadLine();
			for (var t = Stopwatch.StartNew(); ; Thread.Sleep(100))
				try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); return; }
				catch (SocketException) { if (server.HasExited || t.Elapsed.TotalSeconds > 30) throw new InvalidOperationException("VendorServer did not start"); }
		}

		void StopServer()
		{
			if (server == null) return;
			if (!server.HasExited) { server.Kill(true); server.WaitForExit(); }
			server.Dispose(); server = null;
		}

		// The server restarts with its seed: every session token it gave is forgotten.
		public void RestartServer() { StopServer(); StartServer(); }

		// Freezes or thaws the server's process: meanwhile the app's requests wait for their answer.
		public void PauseServer(bool pause) => Process.Start("kill", new[] { pause ? "-STOP" : "-CONT", server.Id.ToString() }).WaitForExit();

		// The device restarts on the same folder: the app starts again from its launcher.
		public void Restart() { Device?.Stop(); Device = new DeviceHost(Folder, mac, network); Device.Start(); }

		// Runs the commands; returns the last screen. A refused command or a crash fails the test.
		public string Do(params string[] commands)
		{
			string s = null;
			foreach (var c in commands)
			{
				s = Device.Execute(c);
				Assert.False(s.StartsWith("error:"), c + " -> " + s);
				Assert.DoesNotContain("crash: ", s);
			}
			return s;
		}

		public string Screen()
		{
			var s = Device.Screen();
			Assert.DoesNotContain("crash: ", s);
			return s;
		}

		public string Login(string user, string password, bool store = false) =>
			Do(new[] { "type editTextUsername " + user, "type editTextPassword " + password }.Concat(store ? new[] { "tap checkBoxStorePassword" } : new string[0]).Append("tap buttonLogin").ToArray());

		// The customer as the server keeps it, read with a login of its own.
		public JsonNode ServerCustomer(string user, string password)
		{
			using var http = new HttpClient();
			var r = http.PostAsync(Url + "api/login", new StringContent(new JsonObject { ["Username"] = user, ["Password"] = password }.ToJsonString(), Encoding.UTF8, "application/json")).Result;
			return JsonNode.Parse(r.Content.ReadAsStringAsync().Result)["Customer"];
		}

		public void Dispose()
		{
			Device?.Stop();
			StopServer();
			try { Directory.Delete(Folder, true); if (data != null) File.Delete(data); } catch (IOException) { }
		}
	}
}
