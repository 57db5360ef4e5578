/*
 * Exercises the companion both in-process and as child processes. Some tests call Program.Main
 * directly and capture the console; others start Companion.dll, or the launch script with the Game
 * assembly, and poll the fixed loopback address until the listener answers. Serving runs each test
 * body and then kills the started process tree. A save root can be passed to a child through an
 * environment variable.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Xunit;

// The listener has one fixed port, so the tests that start it run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Romestead.Companion.Tests;

public class CompanionTests
{
    private const string Address = "http://127.0.0.1:4598";
    /// <summary>
    /// One client is shared by all tests.
    /// </summary>
    private static readonly HttpClient Http = new();
    private static readonly string Companion = Path.Combine(AppContext.BaseDirectory, "Companion.dll");
    private static readonly string Launch = Path.Combine(AppContext.BaseDirectory, "launch");
    private static readonly string Game = Path.Combine(AppContext.BaseDirectory, "Game.dll");

    [Fact]
    public async Task WrongCommandLinePrintsTheLauncherHintAndExits2()
    {
        var error = new StringWriter();
        // Replaces the process-wide error writer so the message Main prints can be read back.
        Console.SetError(error);
        Assert.Equal(2, await Program.Main(new[] { "--diagnostic", "extra" }));
        Assert.Contains("included launcher", error.ToString());
    }

    [Fact]
    public async Task VerifyCaptureLayoutReadsEveryTileBackAtItsStride()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Assert.Equal(0, await Program.Main(new[] { "--verify-capture-layout" }));
        // The 3×2 verification grid must report stride 4 and 8 bytes, in camelCase field order.
        Assert.Equal("{\"width\":3,\"height\":2,\"stride\":4,\"bytes\":8,\"matches\":true}", output.ToString().Trim());
    }

    [Fact]
    public void VerifyFixturePathOverridesPutsEveryFolderInsideTheRoot()
    {
        // Apply sets process-wide environment variables, so it runs in a child process and not in
        // the test process.
        using var process = Start("dotnet", null, Companion, "--verify-fixture-path-overrides");
        var result = JsonDocument.Parse(process.StandardOutput.ReadToEnd()).RootElement;
        var root = result.GetProperty("root").GetString();
        var folders = result.GetProperty("folders").EnumerateObject().ToList();
        Assert.Equal(3, folders.Count);
        Assert.All(folders, folder => Assert.StartsWith(root + "/", folder.Value.GetString()));
    }

    [Fact]
    public async Task DiagnosticServesSnapshotsAndTheirSerializationWithoutAGame()
    {
        await Serving(Start("dotnet", null, Companion, "--diagnostic"), async () =>
        {
            // Get retries, so this first request may come before the listener is up.
            Assert.False((await Get("/v1/health")).GetProperty("attached").GetBoolean());
            await Get("/v1/snapshot");
            var snapshot = await Get("/v1/snapshot");
            // Each snapshot request adds one to the revision, starting from 0, so the second
            // request returns 2.
            Assert.Equal(2, snapshot.GetProperty("revision").GetInt64());
            var terrain = snapshot.GetProperty("families").GetProperty("terrain");
            Assert.Equal(JsonValueKind.Null, terrain.GetProperty("data").ValueKind);
            Assert.Equal("no game attached", terrain.GetProperty("reason").GetString());
            // Both snapshots carry the same null terrain; the test expects the metrics at revision
            // 2 with contentRevision 1 and replaced false.
            var metrics = (await Get("/v1/health")).GetProperty("serialization").GetProperty("families").GetProperty("terrain");
            Assert.False(metrics.GetProperty("replaced").GetBoolean());
            Assert.Equal(2, metrics.GetProperty("revision").GetInt64());
            Assert.Equal(1, metrics.GetProperty("contentRevision").GetInt64());
            Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(Address + "/v1/unknown")).StatusCode);
        });
    }

    [Fact]
    public void RecordKeepsLatestForAnotherSessionOrAnOlderRevision()
    {
        // Start is not called here, so this is the initial snapshot's session id.
        var session = CompanionRuntime.Snapshot.SessionId;
        Record(new Snapshot(session, 5, NativeHostReader.Families(5)));
        var latest = SerializationMetrics.Latest;
        Assert.Equal(5, latest?.Revision);
        Record(new Snapshot("another session", 9, NativeHostReader.Families(9)));
        Record(new Snapshot(session, 4, NativeHostReader.Families(4)));
        // Same checks reference identity: neither a foreign session nor a lower revision may
        // replace the stored latest entry.
        Assert.Same(latest, SerializationMetrics.Latest);
    }

    [Fact]
    public async Task TheLaunchedGameServesItsTerrainAndSavesUnderTheSaveRoot()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        await Serving(Start(Launch, root + "/", "dotnet", Game), async () =>
        {
            Assert.True((await Get("/v1/health")).GetProperty("attached").GetBoolean());
            // Tick advances every 100 ms, so after this wait serverTick should be above 0.
            await Task.Delay(500);
            var terrain = (await Get("/v1/snapshot")).GetProperty("families").GetProperty("terrain").GetProperty("data");
            // The stand-in's 5 x 3 grid, each row padded to a stride of 8.
            Assert.Equal("AAECAwQAAAABAgMEAAAAAAIDBAABAAAA", terrain.GetProperty("tiles").GetString());
            Assert.True(terrain.GetProperty("observation").GetProperty("serverTick").GetUInt64() > 0);
            // The subfolder is named after the ApplicationData enum member, matching how Apply
            // names the folders under the root.
            Assert.True(File.Exists(Path.Combine(root, "ApplicationData", "Game", "world.save")));
        });
    }

    [Fact]
    public void AnUnusableSaveRootExitsBeforeTheGameStarts()
    {
        // GetTempFileName creates a file, so the save root is a file path and not a usable
        // directory.
        using var process = Start(Launch, Path.GetTempFileName(), "dotnet", Game);
        // The wait is bounded at 20 seconds so a hung child fails the test instead of blocking it.
        Assert.True(process.WaitForExit(20000));
        Assert.Equal(1, process.ExitCode);
        Assert.Contains("diagnostic-save-path-gate", process.StandardError.ReadToEnd());
    }

    private static void Record(Snapshot snapshot) => SerializationMetrics.Record(snapshot, Wire.Bytes(snapshot), 0);

    private static Process Start(string file, string saveRoot, params string[] arguments)
    {
        // With a null saveRoot, the child inherits the test process's environment unchanged.
        var start = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        if (saveRoot is not null)
            start.Environment["ROMESTEAD_COMPANION_DIAGNOSTIC_SAVE_ROOT"] = saveRoot;
        return Process.Start(start)!;
    }

    private static async Task Serving(Process process, Func<Task> test)
    {
        try { await test(); }
        finally
        {
            // Killing the whole tree also ends the game the script started, which frees the port
            // for the next test.
            process.Kill(true);
            process.WaitForExit();
        }
    }

    private static async Task<JsonElement> Get(string path)
    {
        // Connection failures are retried every 100 ms for attempts 0 to 99, about 10 seconds; on
        // attempt 100 the exception propagates.
        for (var attempt = 0; ; attempt++)
        {
            try { return JsonDocument.Parse(await Http.GetStringAsync(Address + path)).RootElement; }
            catch (HttpRequestException) when (attempt < 100) { await Task.Delay(100); }
        }
    }
}
