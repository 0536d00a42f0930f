// Stand-in for the framework's signed-in platform user (never present offline).
using UnityEngine;

namespace ColossalFramework.PlatformServices
{
	public class User
	{
		public string personaName;

		public Texture2D largeAvatar;
	}
}
