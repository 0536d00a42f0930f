/// <summary>
/// Reference to one thing in the city: the type in the top byte, its index in the low 24 bits.
/// Reading an index of another type gives 0. A building's prop keeps the building in the low
/// 16 bits and the prop's index in the 8 above.
/// </summary>
public struct InstanceID
{
	private const uint INDEX_MASK = 0xFFFFFFu;

	private uint m_id;

	public static InstanceID Empty => default(InstanceID);

	public bool IsEmpty => m_id == 0u;

	/// <summary>
	/// The packed value, as saves store it.
	/// </summary>
	public uint RawData
	{
		get
		{
			return m_id;
		}
		set
		{
			m_id = value;
		}
	}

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

	public ushort Building
	{
		get
		{
			return (ushort)Get(InstanceType.Building);
		}
		set
		{
			Set(InstanceType.Building, value);
		}
	}

	public ushort NetNode
	{
		get
		{
			return (ushort)Get(InstanceType.NetNode);
		}
		set
		{
			Set(InstanceType.NetNode, value);
		}
	}

	public ushort NetSegment
	{
		get
		{
			return (ushort)Get(InstanceType.NetSegment);
		}
		set
		{
			Set(InstanceType.NetSegment, value);
		}
	}

	public byte District
	{
		get
		{
			return (byte)Get(InstanceType.District);
		}
		set
		{
			Set(InstanceType.District, value);
		}
	}

	public byte Park
	{
		get
		{
			return (byte)Get(InstanceType.Park);
		}
		set
		{
			Set(InstanceType.Park, value);
		}
	}

	public ushort TransportLine
	{
		get
		{
			return (ushort)Get(InstanceType.TransportLine);
		}
		set
		{
			Set(InstanceType.TransportLine, value);
		}
	}

	public uint Tree
	{
		get
		{
			return Get(InstanceType.Tree);
		}
		set
		{
			Set(InstanceType.Tree, value);
		}
	}

	public ushort Disaster
	{
		get
		{
			return (ushort)Get(InstanceType.Disaster);
		}
		set
		{
			Set(InstanceType.Disaster, value);
		}
	}

	public void SetBuildingProp(ushort building, int propIndex)
	{
		Set(InstanceType.BuildingProp, building | ((uint)propIndex & 0xFFu) << 16);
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
