/// <summary>
/// Reference to one thing in the city: the type in the top byte, its index in the low 24 bits.
/// Reading an index of another type gives 0.
/// </summary>
public struct InstanceID
{
	private const uint INDEX_MASK = 0xFFFFFFu;

	private uint m_id;

	public static InstanceID Empty => default(InstanceID);

	public InstanceType Type
	{
		get
		{
			return (InstanceType)(m_id >> 24);
		}
	}

	public ushort Vehicle
	{
		get
		{
			return (ushort)Get(InstanceType.Vehicle);
		}
		set
		{
			Set(InstanceType.Vehicle, value);
		}
	}

	public ushort ParkedVehicle
	{
		get
		{
			return (ushort)Get(InstanceType.ParkedVehicle);
		}
		set
		{
			Set(InstanceType.ParkedVehicle, value);
		}
	}

	public ushort CitizenInstance
	{
		get
		{
			return (ushort)Get(InstanceType.CitizenInstance);
		}
		set
		{
			Set(InstanceType.CitizenInstance, value);
		}
	}

	public uint Citizen
	{
		get
		{
			return Get(InstanceType.Citizen);
		}
		set
		{
			Set(InstanceType.Citizen, value);
		}
	}

	private uint Get(InstanceType type)
	{
		return (Type == type) ? (m_id & INDEX_MASK) : 0u;
	}

	private void Set(InstanceType type, uint index)
	{
		m_id = ((uint)type << 24) | (index & INDEX_MASK);
	}
}
