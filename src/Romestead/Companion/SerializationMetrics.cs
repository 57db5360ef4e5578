/*
 * Tracks per-family serialization sizes and change status for snapshots of the current companion
 * session. Record parses the serialized JSON, hashes each family's data text, and compares that
 * hash and the family's standing tuple with the entry kept from the last call. When either
 * differs, the family's content revision goes up. The result is published with a volatile write,
 * so Latest readers get a complete record without taking the lock.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Romestead.Companion;

internal sealed record SnapshotSerialization(long Revision, int Bytes, double Milliseconds, IReadOnlyDictionary<string, FamilySerialization> Families);

internal sealed record FamilySerialization(int Bytes, bool Replaced, long Revision, long ContentRevision);

internal static class SerializationMetrics
{
    private static readonly object Gate = new();
    /// <summary>
    /// Keyed by family name with ordinal comparison. It is cleared when the session changes, so
    /// content revisions restart.
    /// </summary>
    private static readonly Dictionary<string, (byte[] Hash, string Standing, long Revision, long ContentRevision)> Previous = new(StringComparer.Ordinal);
    private static string? _session;
    private static SnapshotSerialization? _latest;

    internal static SnapshotSerialization? Latest => Volatile.Read(ref _latest);

    internal static void Record(Snapshot snapshot, byte[] bytes, double milliseconds)
    {
        if (snapshot.SessionId != CompanionRuntime.Snapshot.SessionId)
            return;
        lock (Gate)
        {
            // Drops an older revision from the same session so that a late call cannot overwrite
            // newer metrics.
            if (_session == snapshot.SessionId && _latest is not null && snapshot.Revision < _latest.Revision)
                return;
            if (_session != snapshot.SessionId)
            {
                _session = snapshot.SessionId;
                Previous.Clear();
            }

            var families = new SortedDictionary<string, FamilySerialization>(StringComparer.Ordinal);
            using var document = JsonDocument.Parse(bytes);
            foreach (var property in document.RootElement.GetProperty("families").EnumerateObject())
            {
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(property.Value.GetProperty("data").GetRawText()));
                var family = snapshot.Families[property.Name];
                var standing = Wire.Text((family.SchemaVersion, family.Scope, family.Retention, family.Reason, family.SourceType, family.SourceVersion));
                var replaced = !Previous.TryGetValue(property.Name, out var previous) || standing != previous.Standing || !hash.AsSpan().SequenceEqual(previous.Hash);
                var revision = family.Revision;
                // With no stored entry, previous is default, so a family's first appearance yields
                // ContentRevision 1 (0 + 1).
                var contentRevision = replaced ? previous.ContentRevision + 1 : previous.ContentRevision;
                Previous[property.Name] = (hash, standing, revision, contentRevision);
                // Bytes counts the whole family object's raw JSON, not only its data member.
                families[property.Name] = new FamilySerialization(Encoding.UTF8.GetByteCount(property.Value.GetRawText()), replaced, revision, contentRevision);
            }

            Volatile.Write(ref _latest, new SnapshotSerialization(snapshot.Revision, bytes.Length, milliseconds, families));
        }
    }
}
