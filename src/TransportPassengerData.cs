using ColossalFramework.IO;

/// <summary>
/// Passengers of a line or of a transport type over a cycle, by kind: residents and tourists,
/// each age group, and those who own a car.
/// </summary>
public struct TransportPassengerData
{
	/// <summary>
	/// One count: temp gathers this cycle, final holds the last cycle, and the average follows
	/// the finals.
	/// </summary>
	public struct Count
	{
		public uint m_tempCount;

		public uint m_finalCount;

		public uint m_averageCount;

		public void Update()
		{
			m_averageCount = (m_averageCount * 18 + m_finalCount + m_tempCount + 18) / 20;
			m_finalCount = m_tempCount;
			m_tempCount = 0u;
		}

		public void Serialize(DataSerializer s)
		{
			s.WriteUInt32(m_tempCount);
			s.WriteUInt32(m_finalCount);
			s.WriteUInt32(m_averageCount);
		}

		public void Deserialize(DataSerializer s)
		{
			m_tempCount = s.ReadUInt32();
			m_finalCount = s.ReadUInt32();
			m_averageCount = s.ReadUInt32();
		}
	}

	public Count m_residentPassengers;

	public Count m_touristPassengers;

	public Count m_childPassengers;

	public Count m_teenPassengers;

	public Count m_youngPassengers;

	public Count m_adultPassengers;

	public Count m_seniorPassengers;

	public Count m_carOwningPassengers;

	/// <summary>
	/// Ends a cycle: every count's temp becomes its final and feeds its average.
	/// </summary>
	public void Update()
	{
		m_residentPassengers.Update();
		m_touristPassengers.Update();
		m_childPassengers.Update();
		m_teenPassengers.Update();
		m_youngPassengers.Update();
		m_adultPassengers.Update();
		m_seniorPassengers.Update();
		m_carOwningPassengers.Update();
	}

	public void Serialize(DataSerializer s)
	{
		m_residentPassengers.Serialize(s);
		m_touristPassengers.Serialize(s);
		m_childPassengers.Serialize(s);
		m_teenPassengers.Serialize(s);
		m_youngPassengers.Serialize(s);
		m_adultPassengers.Serialize(s);
		m_seniorPassengers.Serialize(s);
		m_carOwningPassengers.Serialize(s);
	}

	public void Deserialize(DataSerializer s)
	{
		m_residentPassengers.Deserialize(s);
		m_touristPassengers.Deserialize(s);
		m_childPassengers.Deserialize(s);
		m_teenPassengers.Deserialize(s);
		m_youngPassengers.Deserialize(s);
		m_adultPassengers.Deserialize(s);
		m_seniorPassengers.Deserialize(s);
		m_carOwningPassengers.Deserialize(s);
	}
}
