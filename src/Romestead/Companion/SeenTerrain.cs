/*
 * Immutable value holding a world's terrain grid size, tile palette and integer run arrays.
 */
namespace Romestead.Companion;

/// <summary>
/// Generated record equality compares Runs by array reference, not by element contents.
/// </summary>
internal sealed record SeenTerrain(
    string WorldId,
    string CoordinateFrame,
    int Width,
    int Height,
    int Stride,
    TileExtent TileSize,
    string Encoding,
    string Coverage,
    TilePalette Palette,
    int[][] Runs);
