using ColossalFramework;

/// <summary>
/// The live object that start-up makes sure exists before the steps that may fail and report.
/// </summary>
public class ErrorManager : Singleton<ErrorManager>
{
}
