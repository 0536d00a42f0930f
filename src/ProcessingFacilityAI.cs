/// <summary>
/// Turns an input resource (m_customBuffer2) into an output resource (m_customBuffer1).
/// </summary>
public class ProcessingFacilityAI : IndustryBuildingAI
{
	public TransferManager.TransferReason m_inputResource1 = TransferManager.TransferReason.None;

	public TransferManager.TransferReason m_outputResource = TransferManager.TransferReason.None;

	public int m_inputRate1 = 1000;

	public int m_outputRate = 1000;

	/// <summary>
	/// A factory that processes fish belongs to a harbour, not to an industry area.
	/// </summary>
	public bool isFishFactory => m_inputResource1 == TransferManager.TransferReason.Fish;

	/// <summary>
	/// Room for the input: sixteen steps at full rate, at least one truck load (8000).
	/// </summary>
	public int GetInputBufferSize1(ushort buildingID, ref Building data)
	{
		return UnityEngine.Mathf.Max(8000, m_inputRate1 * 16);
	}

	public int GetOutputBufferSize(ushort buildingID, ref Building data)
	{
		return UnityEngine.Mathf.Max(8000, m_outputRate * 16);
	}
}
