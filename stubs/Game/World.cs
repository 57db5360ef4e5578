// A plain stand-in for the game, which is not rebuilt here: a small world whose static fields the
// companion reads, a save written where a game keeps its saves, and a tick that advances.
namespace Game;

public static class World
{
    public static string WorldId = "stand-in";
    public static ulong Tick;
    public static byte[,] Tiles = { { 0, 1, 2, 3, 4 }, { 1, 2, 3, 4, 0 }, { 2, 3, 4, 0, 1 } };
    public static string[] TileNames = { "water", "sand", "grass", "forest", "rock" };

    public static void Main()
    {
        var saves = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Game"));
        File.WriteAllText(Path.Combine(saves.FullName, "world.save"), WorldId);
        while (true)
        {
            Thread.Sleep(100);
            Tick++;
        }
    }
}
