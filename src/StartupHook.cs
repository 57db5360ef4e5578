/*
 * Startup hook that applies save-path overrides when the diagnostic environment variable is set,
 * then starts the companion runtime.
 */
using Romestead.Companion;

public static class StartupHook
{
  public static void Initialize()
  {
    string? diagnosticSaveRoot = Environment.GetEnvironmentVariable("ROMESTEAD_COMPANION_DIAGNOSTIC_SAVE_ROOT");
    if(diagnosticSaveRoot != null)
    {
      try { FixturePaths.Apply(diagnosticSaveRoot); }
      catch(Exception exception)
      {
        CompanionRuntime.ReportFailure("diagnostic-save-path-gate", exception);
        // A failed override exits the process before the runtime starts, whereas bootstrap
        // failures below are only reported.
        Environment.Exit(1);
        return;
      }
    }

    try { CompanionRuntime.Start(); }
    catch(Exception exception) { CompanionRuntime.ReportFailure("bootstrap", exception); }
  }
}
