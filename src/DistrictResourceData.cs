/*
 * Accumulates a district's amounts of ore, oil, forestry, agricultural, goods, mail and fish in
 * three stages: temp totals gathered during a pass, final totals from the last finished pass, and
 * a slowly moving average. Add sums temp values from another instance, Update folds temp into the
 * average and copies it to final, and Reset clears temp. Update must run before Reset, or that
 * pass's totals are lost. Serialize writes all 21 values, and Deserialize fills defaults for
 * fields that older saves lack.
 */
using ColossalFramework.IO;

public struct DistrictResourceData
{
	public uint m_tempOre;

	public uint m_tempOil;

	public uint m_tempForestry;

	public uint m_tempAgricultural;

	public uint m_tempGoods;

	public uint m_tempMail;

	public uint m_tempFish;

	public uint m_finalOre;

	public uint m_finalOil;

	public uint m_finalForestry;

	public uint m_finalAgricultural;

	public uint m_finalGoods;

	public uint m_finalMail;

	public uint m_finalFish;

	public uint m_averageOre;

	public uint m_averageOil;

	public uint m_averageForestry;

	public uint m_averageAgricultural;

	public uint m_averageGoods;

	public uint m_averageMail;

	public uint m_averageFish;

	public void Add(ref DistrictResourceData data)
	{
		m_tempOre += data.m_tempOre;
		m_tempOil += data.m_tempOil;
		m_tempForestry += data.m_tempForestry;
		m_tempAgricultural += data.m_tempAgricultural;
		m_tempGoods += data.m_tempGoods;
		m_tempMail += data.m_tempMail;
		m_tempFish += data.m_tempFish;
	}

	public void Update()
	{
		// The old average keeps 18/20 of its weight and the previous final and current temp get
		// 1/20 each; the +18 slightly raises the rounding. Example: average 100, final 120, temp
		// 140 gives (1800+120+140+18)/20 = 2078/20 = 103; steady 100s stay at 2018/20 = 100.
		m_averageOre = (m_averageOre * 18 + m_finalOre + m_tempOre + 18) / 20; 
		m_averageOil = (m_averageOil * 18 + m_finalOil + m_tempOil + 18) / 20;
		m_averageForestry = (m_averageForestry * 18 + m_finalForestry + m_tempForestry + 18) / 20;
		m_averageAgricultural = (m_averageAgricultural * 18 + m_finalAgricultural + m_tempAgricultural + 18) / 20;
		m_averageGoods = (m_averageGoods * 18 + m_finalGoods + m_tempGoods + 18) / 20;
		m_averageMail = (m_averageMail * 18 + m_finalMail + m_tempMail + 18) / 20;
		m_averageFish = (m_averageFish * 18 + m_finalFish + m_tempFish + 18) / 20;
		// Final is overwritten only after the averages above have used its previous value.
		m_finalOre = m_tempOre;
		m_finalOil = m_tempOil;
		m_finalForestry = m_tempForestry;
		m_finalAgricultural = m_tempAgricultural;
		m_finalGoods = m_tempGoods;
		m_finalMail = m_tempMail;
		m_finalFish = m_tempFish;
	}

	public void Reset()
	{ 
		m_tempOre = 0; 
		m_tempOil = 0;
		m_tempForestry = 0;
		m_tempAgricultural = 0;
		m_tempGoods = 0;
		m_tempMail = 0;
		m_tempFish = 0;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempOre);
		s.WriteUInt32(m_tempOil);
		s.WriteUInt32(m_tempForestry);
		s.WriteUInt32(m_tempAgricultural);
		s.WriteUInt32(m_tempGoods);
		s.WriteUInt32(m_finalOre);
		s.WriteUInt32(m_finalOil); 
		s.WriteUInt32(m_finalForestry);
		s.WriteUInt32(m_finalAgricultural);
		s.WriteUInt32(m_finalGoods);
		s.WriteUInt32(m_averageOre);
		s.WriteUInt32(m_averageOil);
		s.WriteUInt32(m_averageForestry);
		s.WriteUInt32(m_averageAgricultural);
		s.WriteUInt32(m_averageGoods);
		// Mail and fish come after the first five resources' averages, matching the version-gated
		// reads in Deserialize.
		s.WriteUInt32(m_tempMail);
		s.WriteUInt32(m_finalMail);
		s.WriteUInt32(m_averageMail);
		s.WriteUInt32(m_tempFish);
		s.WriteUInt32(m_finalFish);
		s.WriteUInt32(m_averageFish);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempOre = s.ReadUInt32();
		m_tempOil = s.ReadUInt32();
		m_tempForestry = s.ReadUInt32();
		m_tempAgricultural = s.ReadUInt32();
		m_tempGoods = s.ReadUInt32();
		m_finalOre = s.ReadUInt32();
		m_finalOil = s.ReadUInt32();
		m_finalForestry = s.ReadUInt32();
		m_finalAgricultural = s.ReadUInt32();
		m_finalGoods = s.ReadUInt32();
		// Saves older than version 122 have no averages, so they start from the loaded final
		// totals.
		if (s.version >= 122u)
		{
			m_averageOre = s.ReadUInt32();
			m_averageOil = s.ReadUInt32();
			m_averageForestry = s.ReadUInt32();
			m_averageAgricultural = s.ReadUInt32();
			m_averageGoods = s.ReadUInt32();
		}
		else
		{
			m_averageOre = m_finalOre ;
			m_averageOil = m_finalOil;
			m_averageForestry = m_finalForestry;
			m_averageAgricultural = m_finalAgricultural;
			m_averageGoods = m_finalGoods;
			
		}
		// Mail fields exist only from version 111014, and fish fields only from 113013; older
		// saves start those at zero.
		if (s.version >= 111014u)
		{
			m_tempMail = s.ReadUInt32();
			m_finalMail = s.ReadUInt32();
			m_averageMail = s.ReadUInt32();
		}
		else
		{
			m_tempMail = 0u;
			m_finalMail = 0u;
			m_averageMail = 0u;
		}
		if (s.version >= 113013u)
		{
			m_tempFish = s.ReadUInt32();
			m_finalFish = s.ReadUInt32();
			m_averageFish = s.ReadUInt32();
		}
		else
		{
			m_tempFish = 0u;
			m_finalFish = 0u;
			m_averageFish = 0u;
		}
	}
}
