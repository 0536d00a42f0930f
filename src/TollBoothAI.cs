using UnityEngine;

/// <summary>
/// A toll booth on a road: vehicles passing pay its toll, which the player sets per booth
/// (kept in hundredths in the building's first custom buffer).
/// </summary>
public class TollBoothAI : PlayerBuildingAI
{
	public int m_tollPrice = 100;

	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		base.CreateBuilding(buildingID, ref data);
		SetTollPrice(buildingID, ref data, m_tollPrice);
	}

	public int GetTollPrice(ushort buildingID, ref Building data)
	{
		return data.m_customBuffer1;
	}

	public void SetTollPrice(ushort buildingID, ref Building data, int price)
	{
		data.m_customBuffer1 = (ushort)Mathf.Clamp(price, 0, 65535);
	}
}
