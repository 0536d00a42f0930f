/// <summary>
/// A fish farm: it raises fish (m_outputResource) into its store, kept in the building's second
/// custom buffer in hundredths; the store grows with the rate the farm works at.
/// </summary>
public class FishFarmAI : PlayerBuildingAI
{
	public int m_storageBufferSize = 20000;

	public TransferManager.TransferReason m_outputResource = TransferManager.TransferReason.Fish;

	public int GetStorageBufferSize(ushort buildingID, ref Building data)
	{
		int rate = GetProductionRate(data.m_productionRate, GetBudget(buildingID, ref data));
		return m_storageBufferSize * UnityEngine.Mathf.Max(rate, 100) / 100;
	}
}
