/*
 * Reads the host's world by reflection on the static fields WorldId, Tick, Tiles and TileNames,
 * and packs it into snapshot families. Families looks the type up once, captures terrain only when
 * the type exists, and wraps it in a single "terrain" family, with null data and a reason
 * otherwise. Capture copies the row-major tile grid into a flat byte plane with each row padded to
 * a multiple of four.
 */
using System.Reflection;

namespace Romestead.Companion;

/// <summary>
/// Reads the host's world, the static type Game.World of the game's entry assembly, into the
/// capture records; Host is null where the entry assembly is the companion itself.
/// </summary>
internal static class NativeHostReader
{
    internal static Type? Host => Assembly.GetEntryAssembly()?.GetType("Game.World");

    internal static HostTerrain Capture(string worldId, ulong tick, byte[,] tiles, string[] tileNames)
    {
        // Stride rounds width up to a multiple of 4: width 3 gives (3+3)&~3 = 4, width 5 gives 8.
        int height = tiles.GetLength(0), width = tiles.GetLength(1), stride = (width + 3) & ~3;
        // Padding bytes past each row's width stay zero.
        var plane = new byte[stride * height];
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
                plane[y * stride + x] = tiles[y, x];
        return new HostTerrain(worldId, "tile-grid", width, height, stride, new TileExtent(1, 1), "whole-world",
            "u8-per-tile", new TilePalette(tileNames), plane, null!, new[] { "heights" }, new HostObservation(tick, DateTimeOffset.UtcNow));
    }

    internal static IReadOnlyDictionary<string, SnapshotFamily> Families(long revision)
    {
        var host = Host;
        // Each cast needs the field to exist and hold exactly that type; otherwise the exception
        // reaches Serve's handler, which answers 500.
        object Field(string name) => host!.GetField(name)!.GetValue(null)!;
        var terrain = host is null ? null : Capture((string)Field("WorldId"), (ulong)Field("Tick"), (byte[,])Field("Tiles"), (string[])Field("TileNames"));
        return new Dictionary<string, SnapshotFamily>
        {
            ["terrain"] = new(1, "whole-world", "latest-capture", host is null ? "no game attached" : null, "native-host",
                host?.Assembly.GetName().Version?.ToString() ?? "none", revision, terrain),
        };
    }

    internal static object VerifyCaptureLayout()
    {
        // A 3-wide, 2-high grid gives stride 4 and an 8-byte plane.
        var tiles = new byte[,] { { 1, 2, 3 }, { 4, 5, 6 } };
        var terrain = Capture("verify", 0, tiles, new[] { "none", "a", "b", "c", "d", "e", "f" });
        var matches = true;
        for (var y = 0; y < terrain.Height; y++)
            for (var x = 0; x < terrain.Width; x++)
                matches &= terrain.Tiles[y * terrain.Stride + x] == tiles[y, x];
        return new { width = terrain.Width, height = terrain.Height, stride = terrain.Stride, bytes = terrain.Tiles.Length, matches };
    }
}
