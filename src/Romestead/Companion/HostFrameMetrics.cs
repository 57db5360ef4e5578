/*
 * Immutable positional records that carry measurements: timings in double fields and counts in
 * integer fields. They have value-based equality and no behavior of their own.
 */
using System.Buffers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Romestead.Companion;

internal sealed record HostFamilyMetrics(double ServerMilliseconds, double WorkerMilliseconds, int Bytes, long Revision, long Changes);

internal sealed record HostServerCapture(
    double Milliseconds,
    double TargetFrameMilliseconds,
    ulong ServerTick,
    int ServerThreadId);

/// <summary>
/// No value here is validated, so zero or negative sizes and counts are stored as given.
/// </summary>
internal sealed record HostBufferPreparation(
    double NativeMetadataMilliseconds,
    double WorkerMilliseconds,
    int Width,
    int Height,
    int EntityCapacity,
    long Allocations,
    long Reuses,
    long GrowthRepreparations);

internal sealed record HostTerrainCopy(double PlaneMilliseconds, double PaletteMilliseconds);
