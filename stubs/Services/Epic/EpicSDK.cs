// Stand-in for the Epic online-services wrapper: offline, nobody signed in, nothing owned, no achievement icons.
using System;
using UnityEngine;

public class EpicSDK
{
	private static EpicSDK sInstance;

	public string m_EpicUserID;

	public string m_LoginCredentialId;

	public string m_LoginCredentialToken;

	public static EpicSDK instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new EpicSDK();
			}
			return sInstance;
		}
	}

	public static void Initialize()
	{
		EpicSDK ensured = instance;
	}

	public bool areAchievementsAvailable
	{
		get { return false; }
	}

	// Signing in needs the online service: with the credentials given it still ends signed out.
	public void LoginToAuth()
	{
		Debug.Log("EpicSDK: offline, not signed in");
	}

	public Texture2D GetAchievementIcon(string achievementId)
	{
		return null;
	}

	public bool IsDLCOwned(Enum dlc)
	{
		return false;
	}

	// The store cannot be reached offline: nothing is bought.
	public void PurchaseDLC(Enum dlc)
	{
		Debug.Log("EpicSDK: offline, cannot purchase " + dlc);
	}
}
