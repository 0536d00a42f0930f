// Stand-in for the framework's command-line option parser: the Mono.Options parser under the framework's name.
namespace ColossalFramework
{
	public class OptionSet : Mono.Options.OptionSet
	{
	}
}
