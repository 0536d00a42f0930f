// Stand-in for the framework's ColossalFramework.Json namespace: src opens it with a using but names nothing in it, so it only has to exist.
namespace ColossalFramework.Json
{
	internal static class NamespaceMarker
	{
	}
}
