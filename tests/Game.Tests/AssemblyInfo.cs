using Xunit;

// The engine, the singletons and the settings are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestProcessStart
{
	// As in the program, Starter's static constructor (data paths, package hooks) runs before any game code,
	// so settings files created by earlier tests land where the started game looks for them.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void RunStarterStaticConstructor()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Starter).TypeHandle);
	}
}
