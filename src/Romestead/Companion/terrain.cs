/*
 * Immutable record types hold a world's terrain grid and an exploration grid as dimensions, an
 * encoding name and jagged integer run arrays, with palette names, chunk regions, heights and
 * biome ids alongside.
 */
using System.Text;
using System.Text.Json;

namespace Romestead.Companion;

/// <summary>
/// Records compare by value, but array members such as Runs and Chunks compare by reference, so two
/// loads with equal contents are not equal.
/// </summary>
internal sealed record LoadedTerrain(
    string WorldId,
    string CoordinateFrame,
    int Width,
    int Height,
    int Stride,
    TileExtent TileSize,
    string Encoding,
    string Coverage,
    TilePalette Palette,
    int[][] Runs,
    TileRegion[] Chunks,
    NativeHeightRuns TileHeights,
    NativeBiomeRuns BiomeIds);

internal sealed record Exploration(
    int Width,
    int Height,
    string Encoding,
    int[][] Runs,
    TileExtent TileSize);

internal sealed record TileExtent(int Width, int Height);

internal sealed record TilePalette(string[] Names);

internal sealed record TileRegion(int X, int Y, int Width, int Height);

internal sealed record NativeHeightRuns(int[][] Runs);

internal sealed record NativeBiomeRuns(int[][] Runs);
