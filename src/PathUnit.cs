/// <summary>
/// A piece of a found path: up to 12 positions (segment, lane, offset along it), continued in
/// the unit m_nextPathUnit.
/// </summary>
public struct PathUnit
{
	public struct Position
	{
		public ushort m_segment;

		public byte m_offset;

		public byte m_lane;
	}

	// Non-zero while the unit is in use.
	public byte m_simulationFlags;

	public byte m_positionCount;

	public uint m_nextPathUnit;

	public Position m_position00;

	public Position m_position01;

	public Position m_position02;

	public Position m_position03;

	public Position m_position04;

	public Position m_position05;

	public Position m_position06;

	public Position m_position07;

	public Position m_position08;

	public Position m_position09;

	public Position m_position10;

	public Position m_position11;

	/// <summary>
	/// The position at index; false past the unit's count.
	/// </summary>
	public bool GetPosition(int index, out Position position)
	{
		if (index < 0 || index >= m_positionCount)
		{
			position = default(Position);
			return false;
		}
		switch (index)
		{
			case 0:
				position = m_position00;
				break;
			case 1:
				position = m_position01;
				break;
			case 2:
				position = m_position02;
				break;
			case 3:
				position = m_position03;
				break;
			case 4:
				position = m_position04;
				break;
			case 5:
				position = m_position05;
				break;
			case 6:
				position = m_position06;
				break;
			case 7:
				position = m_position07;
				break;
			case 8:
				position = m_position08;
				break;
			case 9:
				position = m_position09;
				break;
			case 10:
				position = m_position10;
				break;
			default:
				position = m_position11;
				break;
		}
		return true;
	}
}
