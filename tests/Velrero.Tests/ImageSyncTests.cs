/*
 * Runs the ImageSync service end to end as a child process and checks its console summary, the
 * resized files and the rows in velrero.products_images. The service's build output is copied once
 * into a temporary folder, and each test instance rewrites config.dat.bin there with its own
 * source and output roots. The config file and the table are thus shared, which relies on xUnit
 * running this class's tests one at a time. Each instance draws source images with known sizes and
 * times and deletes its root when disposed.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace Velrero.Tests;

/// <summary>
/// Runs the built service (dotnet Velrero.Services.ImageSync.dll) with its own config.dat.bin, as a user runs it.
/// </summary>
public class ImageSyncTests : IDisposable
{
	/// <summary>
	/// Lazy defers the copy to the first WriteConfig call and makes it only once, however many
	/// instances are created.
	/// </summary>
	private static readonly Lazy<string> AppDirectory = new(CopyService);
	/// <summary>
	/// Each name is both an output folder under Destination and the exact pixel size expected
	/// there, whatever the source's shape.
	/// </summary>
	private static readonly string[] Sizes = ["64x64", "128x128", "256x256"];
	/// <summary>
	/// xUnit builds one instance per test, so each test has its own root.
	/// </summary>
	private readonly string _root = Directory.CreateTempSubdirectory("velrero-imagesync-").FullName;
	private string Source => Path.Combine(_root, "source");
	private string Destination => Path.Combine(_root, "out");

	public ImageSyncTests()
	{
		// Only the source folder is made; the output folders are left to the service.
		Directory.CreateDirectory(Source);
		WriteConfig(TestDb.AdminUser);
		// Emptying the table lets row counts start at zero; SELECT 1 gives AdminScalar a value,
		// and the wait blocks because a constructor cannot await.
		TestDb.AdminScalar<int>("TRUNCATE velrero.products_images; SELECT 1;").GetAwaiter().GetResult();
	}

	public void Dispose() => Directory.Delete(_root, true);

	[Fact]
	public async Task Scan_renders_every_size_in_the_source_format_writes_rows_and_then_skips_unchanged_files()
	{
		var png = CreateImage("A100/front.png", 300, 200, ImageFormat.Png);
		var jpg = CreateImage("back.jpg", 40, 90, ImageFormat.Jpeg);

		var first = await Run("scan");
		// The write time of one output is kept to show the second scan leaves it untouched.
		var rendered = File.GetLastWriteTimeUtc(Output("64x64", "A100/front.png"));
		var second = await Run("scan");

		Assert.True(first.ExitCode == 0, first.Output);
		Assert.True(first.Output.Contains("Synced: 2, Deleted: 0, Skipped: 0"), first.Output);
		foreach (var size in Sizes)
		{
			using var resizedPng = new Bitmap(Output(size, "A100/front.png"));
			using var resizedJpg = new Bitmap(Output(size, "back.jpg"));
			Assert.Equal(size, $"{resizedPng.Width}x{resizedPng.Height}");
			Assert.Equal(ImageFormat.Png, resizedPng.RawFormat);
			Assert.Equal(ImageFormat.Jpeg, resizedJpg.RawFormat);
		}
		// The row takes its article number from the first folder of the relative path and stores
		// the source's length.
		Assert.Equal("A100|front.png|" + png.Length, await TestDb.AdminScalar<string>(
			"SELECT article_number || '|' || file_name || '|' || source_length FROM velrero.products_images WHERE relative_path = 'A100/front.png';"));
		Assert.Equal(2, await TestDb.AdminScalar<long>("SELECT count(*) FROM velrero.products_images;"));
		Assert.Contains("Synced: 0, Deleted: 0, Skipped: 2", second.Output);
		Assert.Equal(rendered, File.GetLastWriteTimeUtc(Output("64x64", "A100/front.png")));
		Assert.True(jpg.Exists);
	}

	[Fact]
	public async Task Changed_source_is_rendered_again_and_removed_source_loses_its_outputs_and_row()
	{
		CreateImage("A1/changing.png", 30, 30, ImageFormat.Png);
		CreateImage("A2/removed.png", 30, 30, ImageFormat.Png);
		await Run("scan");

		var changed = CreateImage("A1/changing.png", 70, 50, ImageFormat.Png);
		// The new write time differs from the first one, ten minutes back, so the file counts as
		// changed.
		File.SetLastWriteTimeUtc(changed.FullName, DateTime.UtcNow.AddMinutes(-5));
		File.Delete(Path.Combine(Source, "A2/removed.png"));
		var result = await Run("scan");

		Assert.Contains("Synced: 1, Deleted: 1, Skipped: 0", result.Output);
		Assert.Equal(changed.Length, await TestDb.AdminScalar<long>(
			"SELECT source_length FROM velrero.products_images WHERE relative_path = 'A1/changing.png';"));
		Assert.Equal(changed.LastWriteTimeUtc, File.GetLastWriteTimeUtc(Output("128x128", "A1/changing.png")));
		Assert.All(Sizes, size => Assert.False(File.Exists(Output(size, "A2/removed.png"))));
		Assert.False(Directory.Exists(Path.Combine(Destination, "64x64", "A2")));
		Assert.Equal(0, await TestDb.AdminScalar<long>(
			"SELECT count(*) FROM velrero.products_images WHERE relative_path = 'A2/removed.png';"));
	}

	[Fact]
	public async Task Scan_keeps_the_rows_of_an_unreadable_folder_and_a_locked_output_and_goes_on()
	{
		CreateImage("A1/kept.png", 30, 30, ImageFormat.Png);
		CreateImage("A2/removed.png", 30, 30, ImageFormat.Png);
		await Run("scan");

		File.Delete(Path.Combine(Source, "A2/removed.png"));
		// The source folder becomes unreadable and one output folder loses write permission, so
		// the 64x64 file of the removed source cannot be deleted.
		File.SetUnixFileMode(Path.Combine(Source, "A1"), UnixFileMode.None);
		File.SetUnixFileMode(Path.Combine(Destination, "64x64", "A2"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
		var blocked = await Run("scan");
		File.SetUnixFileMode(Path.Combine(Source, "A1"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		File.SetUnixFileMode(Path.Combine(Destination, "64x64", "A2"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		var freed = await Run("scan");

		Assert.True(blocked.ExitCode == 0, blocked.Output);
		// Nothing is counted, yet the 128x128 output is already gone, so other sizes are removed
		// while the row waits.
		Assert.Contains("Synced: 0, Deleted: 0, Skipped: 0", blocked.Output);
		Assert.False(File.Exists(Output("128x128", "A2/removed.png")));
		// With permissions back, the pending delete completes and kept.png, never treated as
		// removed, is skipped as unchanged.
		Assert.Contains("Synced: 0, Deleted: 1, Skipped: 1", freed.Output);
		Assert.True(File.Exists(Output("64x64", "A1/kept.png")));
		Assert.False(File.Exists(Output("64x64", "A2/removed.png")));
		Assert.Equal(1, await TestDb.AdminScalar<long>("SELECT count(*) FROM velrero.products_images;"));
	}

	[Fact]
	public async Task Watch_scans_first_then_renders_a_dropped_file_and_stops_cleanly_on_ctrl_c()
	{
		CreateImage("initial.png", 20, 20, ImageFormat.Png);
		CreateImage("A5/inner.png", 20, 20, ImageFormat.Png);
		var output = new StringBuilder();
		// No arguments starts watch mode, which scans before reporting the watcher active.
		using var process = Start([], output);

		await WaitFor(output, "Watcher is active.");
		Assert.True(File.Exists(Output("64x64", "initial.png")));
		CreateImage("dropped.gif", 25, 25, ImageFormat.Gif);
		await WaitFor(output, "[SYNC] dropped.gif");
		Assert.True(File.Exists(Output("256x256", "dropped.gif")));
		// A moved folder shows as new files under the new name and removals under the old one.
		Directory.Move(Path.Combine(Source, "A5"), Path.Combine(Source, "A6"));
		await WaitFor(output, "[SYNC] A6/inner.png");
		await WaitFor(output, "[DELETE] Removed after watcher event. A5/inner.png");
		Assert.False(File.Exists(Output("64x64", "A5/inner.png")));

		// Signal 2 is SIGINT, what Ctrl+C sends; kill returns 0 when it was delivered.
		Assert.Equal(0, kill(process.Id, 2));
		Assert.True(process.WaitForExit(20000), output.ToString());
		Assert.Equal(0, process.ExitCode);
		Assert.Contains("Image sync has been stopped.", output.ToString());
	}

	[Fact]
	public async Task A_refused_row_delete_is_reported_and_the_row_stays()
	{
		CreateImage("A3/removed.png", 30, 30, ImageFormat.Png);
		await Run("scan");
		File.Delete(Path.Combine(Source, "A3/removed.png"));
		// The trigger raises on every row delete, so the service's delete fails.
		await TestDb.AdminScalar<int>("""
			CREATE FUNCTION velrero.refuse_delete() RETURNS trigger LANGUAGE plpgsql AS $$BEGIN RAISE EXCEPTION 'delete refused'; END$$;
			CREATE TRIGGER refuse_delete BEFORE DELETE ON velrero.products_images FOR EACH ROW EXECUTE FUNCTION velrero.refuse_delete();
			SELECT 1;
			""");
		try
		{
			var result = await Run("scan");

			Assert.Contains("[DB] Cannot delete the record of A3/removed.png: ", result.Output);
			Assert.Contains("delete refused", result.Output);
			Assert.Equal(1, await TestDb.AdminScalar<long>("SELECT count(*) FROM velrero.products_images;"));
		}
		finally
		{
			// CASCADE also drops the trigger depending on the function, so later deletes work
			// again.
			await TestDb.AdminScalar<int>("DROP FUNCTION velrero.refuse_delete() CASCADE; SELECT 1;");
		}
	}

	[Fact]
	public async Task Unknown_mode_and_missing_required_setting_exit_with_1_and_say_why()
	{
		var unknown = await Run("rescan");
		// The empty user name stays in the shared config until the next constructor rewrites it.
		WriteConfig(userName: "");
		var missing = await Run("scan");

		Assert.Equal(1, unknown.ExitCode);
		Assert.Contains("Unknown mode 'rescan'", unknown.Output);
		Assert.Equal(1, missing.ExitCode);
		Assert.Contains("Config 'DB_USER_NAME' cannot be empty.", missing.Output);
	}

	private FileInfo CreateImage(string relativePath, int width, int height, ImageFormat format)
	{
		var path = Path.Combine(Source, relativePath);
		Directory.CreateDirectory(Path.GetDirectoryName(path)!);
		using (var bitmap = new Bitmap(width, height))
		{
			using (var graphics = Graphics.FromImage(bitmap))
			{
				// The colour depends on the size, so a redraw at another size changes the file;
				// 300 by 200 gives red 44 and green 200.
				graphics.Clear(Color.FromArgb(width % 256, height % 256, 120));
			}

			bitmap.Save(path, format);
		}

		// Every source starts ten minutes in the past, a point the changed-file test moves to
		// five.
		File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-10));
		return new FileInfo(path);
	}

	private string Output(string size, string relativePath) => Path.Combine(Destination, size, relativePath);

	private void WriteConfig(string userName) => File.WriteAllLines(Path.Combine(AppDirectory.Value, "config.dat.bin"),
	[
		$"DB_HOST={TestDb.Host}", $"DB_PORT={TestDb.Port}", $"DB_DATA_BASE={TestDb.Database}",
		$"DB_USER_NAME={userName}", $"DB_PASSWORD={TestDb.AdminPassword}",
		$"SourceRoot={Source}", $"DestinationRoot={Destination}"
	]);

	private async Task<(int ExitCode, string Output)> Run(params string[] args)
	{
		var output = new StringBuilder();
		using var process = Start(args, output);
		// After 60 seconds the token cancels the wait, which throws and fails the test.
		await process.WaitForExitAsync(new CancellationTokenSource(60000).Token);
		return (process.ExitCode, output.ToString());
	}

	private static Process Start(string[] args, StringBuilder output)
	{
		// Root runs the service without the DAC override capabilities, so that folder permissions bind it as they bind a user.
		var start = new ProcessStartInfo(Environment.IsPrivilegedProcess ? "setpriv" : "dotnet") { WorkingDirectory = AppDirectory.Value, RedirectStandardOutput = true, RedirectStandardError = true };
		// When privileged, the command line is setpriv with its option, then dotnet, the DLL and
		// the mode arguments.
		if (Environment.IsPrivilegedProcess)
		{
			start.ArgumentList.Add("--bounding-set=-dac_override,-dac_read_search");
			start.ArgumentList.Add("dotnet");
		}

		start.ArgumentList.Add(Path.Combine(AppDirectory.Value, "Velrero.Services.ImageSync.dll"));
		args.ToList().ForEach(start.ArgumentList.Add);
		var process = Process.Start(start)!;
		// Output and error events come on separate threads, so appends are locked; handlers are
		// attached before reading begins so no line is lost.
		process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
		process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		return process;
	}

	private static async Task WaitFor(StringBuilder output, string line)
	{
		// Polls every 100 ms and fails after 30 seconds, showing the output so far.
		for (var waited = 0; !output.ToString().Contains(line); waited += 100)
		{
			Assert.True(waited < 30000, $"'{line}' did not come:\n{output}");
			await Task.Delay(100);
		}
	}

	private static string CopyService()
	{
		// The service's own build output (same configuration as the tests), copied so that each run has its config.dat.bin.
		var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
		// Five Parent steps go from tests/Velrero.Tests/bin/<configuration>/<framework> up to the
		// root holding both projects.
		var root = testOutput.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
		var output = Path.Combine(root, "005_VelreroDataBankPerformanceExtens", "src", "Velrero.Services.ImageSync", "bin", testOutput.Parent.Name, testOutput.Name);
		var directory = Directory.CreateTempSubdirectory("velrero-imagesync-app-").FullName;
		// Files keep their subfolders and go into a fresh folder, so no copy meets an existing
		// file.
		foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
		{
			var target = Path.Combine(directory, Path.GetRelativePath(output, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target)!);
			File.Copy(file, target);
		}

		return directory;
	}

	[DllImport("libc", SetLastError = true)]
	private static extern int kill(int pid, int signal);
}
