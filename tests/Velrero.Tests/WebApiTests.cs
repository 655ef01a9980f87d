/*
 * Starts the web API as a child dotnet process on a free loopback port, pointed at a temporary
 * releases folder, and checks /latest.json against the zips placed there. Each test gets its own
 * folder, log buffer and HttpClient. StartServer must run before any request, because it sets
 * BaseAddress. Server stdout and stderr are collected into _log, which is used both to detect
 * startup and in timeout messages. Dispose kills the process and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Velrero.Tests;

/// <summary>
/// Runs the built update endpoint (dotnet Velrero.Services.WebApi.dll) on 127.0.0.1 over a releases folder of its own.
/// </summary>
public class WebApiTests : IDisposable
{
	private readonly string _releases = Directory.CreateTempSubdirectory("velrero-releases-").FullName;
	private readonly StringBuilder _log = new();
	private readonly HttpClient _http = new();
	private Process? _server;

	public void Dispose()
	{
		// _server is null if StartServer never ran.
		_server?.Kill();
		_server?.Dispose();
		_http.Dispose();
		Directory.Delete(_releases, true);
	}

	/// <summary>
	/// The shape of the /latest.json body, deserialised by GetFromJsonAsync and compared as a whole
	/// record.
	/// </summary>
	private sealed record Latest(string FileName, string Url, string Version, long Size, string Sha256);

	[Fact]
	public async Task Latest_names_the_newest_zip_with_size_and_sha256_and_its_url_downloads_it()
	{
		// 1_10_0 must beat 1_9_0, so versions are compared as numbers and not as text. The beta
		// zip and the Server zip must both be skipped.
		AddZip("Velrero_Client_1_9_0.zip", 1000);
		var newest = AddZip("Velrero_Client_1_10_0.zip", 2000);
		AddZip("Velrero_Client_2_beta_0.zip", 10);
		AddZip("Velrero_Server_9_9_9.zip", 10);
		await StartServer(_releases);

		var latest = await _http.GetFromJsonAsync<Latest>("/latest.json");
		var download = await _http.GetByteArrayAsync(latest!.Url);

		Assert.Equal(new Latest("Velrero_Client_1_10_0.zip", "/Velrero_Client_1_10_0.zip", "1.10.0", 2000,
			Convert.ToHexString(SHA256.HashData(newest)).ToLowerInvariant()), latest);
		Assert.Equal(newest, download);
	}

	[Fact]
	public async Task A_newer_zip_copied_in_later_becomes_latest_and_an_emptied_folder_gives_404()
	{
		AddZip("Velrero_Client_2_0_0.zip", 100);
		await StartServer(_releases);
		Assert.Equal("2.0.0", (await _http.GetFromJsonAsync<Latest>("/latest.json"))!.Version);

		AddZip("Velrero_Client_2_1_0.zip", 300);
		// The server picks up folder changes in the background, so the test polls instead of
		// asserting once.
		await WaitUntil(async () => (await _http.GetFromJsonAsync<Latest>("/latest.json"))!.Version == "2.1.0");

		File.Delete(Path.Combine(_releases, "Velrero_Client_2_0_0.zip"));
		File.Delete(Path.Combine(_releases, "Velrero_Client_2_1_0.zip"));
		await WaitUntil(async () => (await _http.GetAsync("/latest.json")).StatusCode == HttpStatusCode.NotFound);
	}

	[Fact]
	public async Task A_refresh_still_waiting_on_a_locked_zip_does_not_overwrite_a_newer_latest()
	{
		AddZip("Velrero_Client_3_0_0.zip", 100);
		await StartServer(_releases);
		// FileShare.None keeps 3_1_0 locked as if it were still being copied. While the lock is
		// held, 3_2_0 is added and must become latest. After the lock is released and 6 seconds
		// have passed, latest must still be 3.2.0.
		using (var copying = new FileStream(Path.Combine(_releases, "Velrero_Client_3_1_0.zip"), FileMode.CreateNew, FileAccess.Write, FileShare.None))
		{
			copying.Write(new byte[50]);
			copying.Flush();
			await Task.Delay(2500);
			AddZip("Velrero_Client_3_2_0.zip", 100);
			await WaitUntil(async () => (await _http.GetFromJsonAsync<Latest>("/latest.json"))!.Version == "3.2.0");
		}

		await Task.Delay(6000);
		Assert.Equal("3.2.0", (await _http.GetFromJsonAsync<Latest>("/latest.json"))!.Version);
	}

	[Fact]
	public async Task A_missing_folder_gives_404_and_logs_a_warning()
	{
		await StartServer(Path.Combine(_releases, "missing"));

		Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync("/latest.json")).StatusCode);
		Assert.Contains("Releases path does not exist", _log.ToString());
	}

	private byte[] AddZip(string name, int size)
	{
		var bytes = RandomNumberGenerator.GetBytes(size);
		var path = Path.Combine(_releases, name);
		File.WriteAllBytes(path, bytes);
		File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-1));
		return bytes;
	}

	private async Task StartServer(string releasesPath)
	{
		// Port 0 lets the system choose a free port. The probe stops before the server binds to
		// it.
		using var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
		probe.Stop();

		var start = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Velrero.Services.WebApi.dll"), "--urls", url, "--ReleasesPath", releasesPath })
		{
			start.ArgumentList.Add(argument);
		}

		_server = Process.Start(start)!;
		// The output and error handlers can run on different threads, so writes to the shared
		// StringBuilder are locked.
		_server.OutputDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
		_server.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
		_server.BeginOutputReadLine();
		_server.BeginErrorReadLine();
		_http.BaseAddress = new Uri(url);
		// Waits for the host's "Application started" line before any request is sent.
		await WaitUntil(() => Task.FromResult(_log.ToString().Contains("Application started")));
	}

	private async Task WaitUntil(Func<Task<bool>> condition)
	{
		// Polls every 200 ms and fails once 30 seconds of delay have accumulated, putting the
		// server log into the failure message.
		for (var waited = 0; !await condition(); waited += 200)
		{
			Assert.True(waited < 30000, "Timed out:\n" + _log);
			await Task.Delay(200);
		}
	}
}
