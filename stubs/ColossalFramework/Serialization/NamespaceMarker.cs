// Stand-in for the framework's ColossalFramework.Serialization namespace: src opens it with a using but names nothing in it, so it only has to exist.
namespace ColossalFramework.Serialization
{
	internal static class NamespaceMarker
	{
	}
}
