/*
 * Serves snapshots of the host's state as JSON over an HTTP listener on a fixed loopback port.
 * Start opens the listener, ties process exit to a cancellation token that closes it, and runs one
 * background loop that handles requests one at a time through Serve. Each /v1/snapshot request
 * reads fresh families at the next revision, publishes the result as the shared current snapshot,
 * then serializes it and records timing. /v1/health reports the session, whether a host type was
 * found, and the latest serialization metrics.
 */
using System.Diagnostics;
using System.Net;

namespace Romestead.Companion;

/// <summary>
/// One data family of a snapshot; Data is null, with a Reason, when the family is unavailable.
/// </summary>
internal sealed record SnapshotFamily(int SchemaVersion, string Scope, string Retention, string? Reason, string SourceType,
    string SourceVersion, long Revision, object? Data);

internal sealed record Snapshot(string SessionId, long Revision, IReadOnlyDictionary<string, SnapshotFamily> Families);

internal static class CompanionRuntime
{
    /// <summary>
    /// Cancelled on process exit; its token closes the listener, which stops the accept loop.
    /// </summary>
    private static readonly CancellationTokenSource Exit = new();
    /// <summary>
    /// The session id is fixed for the process; revision starts at 0 with no families, so the first
    /// snapshot request yields revision 1 and the second revision 2.
    /// </summary>
    private static Snapshot _snapshot = new(Guid.NewGuid().ToString(), 0, new Dictionary<string, SnapshotFamily>());

    internal static CancellationToken Stopping => Exit.Token;

    /// <summary>
    /// The whole record is swapped, never mutated, so readers see either the old or the new
    /// snapshot.
    /// </summary>
    internal static Snapshot Snapshot => Volatile.Read(ref _snapshot);

    internal static void Start()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:4598/");
        listener.Start();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Exit.Cancel();
        Stopping.Register(listener.Close);
        _ = Task.Run(async () =>
        {
            while (!Stopping.IsCancellationRequested)
            {
                var context = await listener.GetContextAsync();
                try { Serve(context); }
                catch (Exception exception)
                {
                    // A failed request still gets a response: 500 here, then Close below.
                    ReportFailure("request", exception);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        });
    }

    private static void Serve(HttpListenerContext context)
    {
        byte[] body;
        switch (context.Request.Url!.AbsolutePath)
        {
            case "/v1/snapshot":
                // Only this loop writes the snapshot and it serves one request at a time, so the
                // read, increment and write of the revision cannot interleave.
                var revision = Snapshot.Revision + 1;
                var snapshot = new Snapshot(Snapshot.SessionId, revision, NativeHostReader.Families(revision));
                Volatile.Write(ref _snapshot, snapshot);
                // Times only serialization, not the family read above.
                var clock = Stopwatch.StartNew();
                body = Wire.Bytes(snapshot);
                SerializationMetrics.Record(snapshot, body, clock.Elapsed.TotalMilliseconds);
                break;
            case "/v1/health":
                body = Wire.Bytes(new { status = "ok", sessionId = Snapshot.SessionId, attached = NativeHostReader.Host is not null, serialization = SerializationMetrics.Latest });
                break;
            default:
                // Returns before setting a content type, so a 404 has an empty body.
                context.Response.StatusCode = 404;
                return;
        }
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body);
    }

    internal static void ReportFailure(string stage, Exception exception) =>
        Console.Error.WriteLine($"companion failure at {stage}: {exception.Message}");
}
