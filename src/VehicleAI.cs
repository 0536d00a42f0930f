using System;

/// <summary>
/// Behaviour of one vehicle kind; subclasses drive, load and report.
/// </summary>
public class VehicleAI : PrefabAI
{
	[NonSerialized]
	public VehicleInfo m_info;

	/// <summary>
	/// Category used when the asset sets none.
	/// </summary>
	public virtual VehicleInfo.VehicleCategory vehicleCategory
	{
		get
		{
			return VehicleInfo.VehicleCategory.None;
		}
	}

	/// <summary>
	/// Whom the vehicle belongs to; a vehicle kind without owners gives Empty.
	/// </summary>
	public virtual InstanceID GetOwnerID(ushort vehicleID, ref Vehicle data)
	{
		return InstanceID.Empty;
	}

	/// <summary>
	/// Height the editor preview is raised by.
	/// </summary>
	public virtual float GetEditorVerticalOffset()
	{
		return 0f;
	}
}
