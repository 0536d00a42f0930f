/// <summary>
/// Takes a raw resource out of the ground of its industry area and stores it until it is sent.
/// </summary>
public class ExtractingFacilityAI : IndustryBuildingAI
{
	public TransferManager.TransferReason m_outputResource = TransferManager.TransferReason.None;

	public int m_outputRate = 1000;

	/// <summary>
	/// Room for the output, m_customBuffer1: sixteen steps of production at full rate, at least
	/// one truck load (8000).
	/// </summary>
	public int GetOutputBufferSize(ushort buildingID, ref Building data)
	{
		return UnityEngine.Mathf.Max(8000, m_outputRate * 16);
	}
}
