/*
 * Immutable records carrying terrain and entity snapshots from a host, each tagged with the server
 * tick and time it was observed.
 */
namespace Romestead.Companion;
internal sealed record HostTerrain(string WorldId,string CoordinateFrame,int Width,int Height,int Stride,
 TileExtent TileSize,string Coverage,string Encoding,TilePalette Palette,byte[] Tiles,
 object TileHeights,string[] UnavailablePlanes,HostObservation Observation);
/// <summary>
/// Entity fields travel as parallel byte arrays beside string palettes; BaselineRevision and
/// RemovedIds default to null when omitted.
/// </summary>
internal sealed record HostEntities(string WorldId,string CoordinateFrame,string Coverage,string Encoding,
 string SourceModel,string BaseField,string PositionSource,string Eligibility,int Count,string[] BasePalette,
 string[] KindPalette,byte[] Ids,byte[] BaseIndexes,byte[] Positions,byte[] Directions,byte[] KindIndexes,
 byte[] PersistenceFlags,HostObservation Observation,long? BaselineRevision=null,byte[] RemovedIds=null);
internal sealed record HostObservation(ulong ServerTick,DateTimeOffset ObservedAt);
