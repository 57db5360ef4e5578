/*
 * Entry point: prints a verification report, or runs the companion runtime until it signals
 * stopping; any other arguments exit with code 2.
 */
using Romestead.Companion;

internal static class Program
{
  public static async Task<int> Main(string[] args)
  {
    // A mode matches only as the sole argument, so extra arguments reach the usage error.
    if(args.SequenceEqual(new[]{ "--verify-capture-layout" }))
    {
      Console.WriteLine(Wire.Text(NativeHostReader.VerifyCaptureLayout()));
      return 0;
    }
    if(args.SequenceEqual(new[]{ "--verify-fixture-path-overrides" }))
    {
      Console.WriteLine(Wire.Text(FixturePaths.VerifyMechanism()));
      return 0;
    }
    if(!args.SequenceEqual(new[]{ "--diagnostic" }))
    {
      Console.Error.WriteLine("Use the included launcher to attach to Romestead, or --diagnostic to exercise the loopback listener without a game.");
      return 2;
    }
    CompanionRuntime.Start();
    Console.WriteLine("Romestead companion diagnostic listener: http://127.0.0.1:4598/v1/health (no game state).");
    // Cancelling Stopping is the normal way out, so the exception is swallowed.
    try { await Task.Delay(Timeout.Infinite, CompanionRuntime.Stopping); }
    catch(OperationCanceledException) { }
    return 0;
  }
}
