// Stand-in for the UI toolkit's sprite loaded from an address: there is no network, so only a local file
// (a path or a file: address) loads; anything else leaves the sprite without a texture.
using System;
using System.IO;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIUriSprite : UITextureSprite
	{
		private string m_Url;

		public string url
		{
			get { return m_Url; }
			set
			{
				if (value == m_Url)
				{
					return;
				}
				m_Url = value;
				texture = Load(value);
			}
		}

		private static Texture Load(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				return null;
			}
			string path = address.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(address).LocalPath : address;
			if (!File.Exists(path))
			{
				return null;
			}
			Texture2D texture = new Texture2D(2, 2);
			return texture.LoadImage(File.ReadAllBytes(path)) ? texture : null;
		}
	}
}
