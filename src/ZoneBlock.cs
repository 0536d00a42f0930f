/*
 * Models one zoning strip beside a road as a grid of up to 8 rows by 4 columns. Each cell is one
 * bit at (row << 3) | column in several 64-bit masks, and its zone type is a 4-bit value in two
 * more words. CalculateBlock1 builds the valid mask from terrain steepness, the game area and
 * colliding segments. CalculateBlock2 then reads that mask and settles overlaps with nearby
 * blocks, so Block1 must run first; CalculateBlock3 marks cells under buildings. UpdateBlock and
 * ZonesUpdated pass the result to the terrain, building and district managers, and SimulationStep
 * grows buildings on free zoned cells.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using System;
using UnityEngine;

/// <summary>
/// Geometry shared by every method: xDir is 8 units long along m_angle, and zDir is xDir turned a
/// quarter turn. The block covers -4..0 cells along xDir from m_position and -4..RowCount-4 cells
/// along zDir. Column c is centered at (c - 3.5) * xDir and row r at (r - 3.5) * zDir.
/// </summary>
public struct ZoneBlock
{
	/// <summary>
	/// Lifecycle flags sit in the low bits of m_flags. The Calculate methods and ZonesUpdated act
	/// only when FLAG_CREATED is set and FLAG_DELETED is clear.
	/// </summary>
	public const uint FLAG_CREATED = 1;
	public const uint FLAG_DELETED = 2;
	public const uint FLAG_COLLAPSED = 4;
	/// <summary>
	/// SetZone raises this flag only when a cell's zone actually changes, and UpdateBlock clears it
	/// after notifying the district manager.
	/// </summary>
	public const uint FLAG_TYPECHANGED = 8;
	/// <summary>
	/// The row count lives in bits 8–15 of m_flags, and RowCount clamps writes to 0..8.
	/// </summary>
	public const uint FLAG_ROWS = 255 << 8;
	/// <summary>
	/// Nine bits starting at bit 16 hold Distance, which is clamped on write to 0..16.
	/// </summary>
	public const uint FLAG_DISTANCE = 511 << 16;
	public const uint COLUMN_COUNT = 4;

	public uint m_flags;
	/// <summary>
	/// Creation order. In overlap ties the block with the lower value keeps its cells.
	/// </summary>
	public uint m_buildIndex;
	/// <summary>
	/// XZ point the cell grid is laid out from; SimulationStep also reuses its y as the spawn
	/// height.
	/// </summary>
	public Vector3 m_position;
	public float m_angle;
	/// <summary>
	/// Usable cells, one bit at (row &lt;&lt; 3) | column. CalculateBlock1 starts this mask with
	/// every bit set.
	/// </summary>
	public ulong m_valid;
	/// <summary>
	/// Cells that sit exactly on an aligned cell of another block that keeps it. ZonesUpdated skips
	/// them, and PointDistanceSq ranks them farther away.
	/// </summary>
	public ulong m_shared;
	/// <summary>
	/// Cells covered by buildings whose AI does not clear zoning.
	/// </summary>
	public ulong m_occupied1;
	/// <summary>
	/// Cells covered by buildings that clear zoning; CalculateImplementation3 also wipes their zone
	/// nibbles.
	/// </summary>
	public ulong m_occupied2;
	/// <summary>
	/// Zones of columns 0–1. Each row owns the 8 bits starting at row * 8: the low nibble is column
	/// 0 and the high nibble is column 1.
	/// </summary>
	public ulong m_zone1;
	/// <summary>
	/// Same layout for columns 2–3, with column 2 in the low nibble and column 3 in the high one.
	/// </summary>
	public ulong m_zone2;
	/// <summary>
	/// Next block in the same ZoneManager grid cell's singly linked list; 0 ends the list.
	/// </summary>
	public ushort m_nextGridBlock;
	public ushort m_segment;

	public int RowCount {
		get {
			return (int)((m_flags & FLAG_ROWS) >> 8);
		}
		set {
			// Example: a value of 12 is stored as 8. Masking after the shift keeps the result
			// inside bits 8–15.
			m_flags = (m_flags & ~FLAG_ROWS) | (((uint)Mathf.Clamp(value, 0, 8) << 8) & FLAG_ROWS);
		}
	}

	public int Distance
	{
		get
		{
			return (int)((m_flags & FLAG_DISTANCE) >> 16);
		}
		set
		{
			// Example: writing 20 reads back as 16.
			m_flags = (m_flags & ~FLAG_DISTANCE) | (((uint)Mathf.Clamp(value, 0, 16) << 16) & FLAG_DISTANCE);
		}
	}

	/// <summary>
	/// Returns a mask of the cells in the RowCount rows and four columns whose inset square
	/// intersects quad. Each square spans 0.1 to 0.9 of its 8-unit slot on both axes, so a quad
	/// that only grazes a border between two cells claims neither.
	/// </summary>
	private ulong OverlapQuad(Quad2 quad)
	{
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		Vector2 center = VectorUtils.XZ(m_position);
		ulong occupied = 0;
		for (int row = 0; row < rowCount; row++)
		{
			Vector2 rowStart = (row - 3.9f) * zDir;
			Vector2 rowEnd = (row - 3.1f) * zDir;
			for (int column = 0; column < COLUMN_COUNT; column++)
			{
				Vector2 columnStart = (column - 3.9f) * xDir;
				Vector2 columnEnd = (column - 3.1f) * xDir;
				Vector2 cellCenter = center + (columnEnd + columnStart + rowEnd + rowStart) * 0.5f;
				// Cheap reject first. An inset square reaches at most 3.2 units from its center,
				// so a ±6 box around the center must touch the quad's bounding box before the
				// exact intersection test is worth running.
				if (min.x <= cellCenter.x + 6f && min.y <= cellCenter.y + 6f && cellCenter.x - 6f <= max.x && cellCenter.y - 6f <= max.y)
				{
					Quad2 cellQuad = default(Quad2);
					cellQuad.a = center + columnStart + rowStart;
					cellQuad.b = center + columnEnd + rowStart;
					cellQuad.c = center + columnEnd + rowEnd;
					cellQuad.d = center + columnStart + rowEnd;
					if (quad.Intersect(cellQuad))
					{
						occupied |= (ulong)1 << ((row << 3) | column);
					}
				}
			}
		}
		return occupied;
	}

	/// <summary>
	/// Clears from valid every cell of this block covered by the segment's surface. The surface is
	/// approximated as eight quads along the segment's Bezier curve, with a half-width of at least
	/// 0.9, plus optional cap and tip quads at end, bend or junction nodes. The bounds passed in
	/// are this block's bounding box and gate each quad before the cell test.
	/// </summary>
	private void CalculateImplementation1(ushort blockID, ushort segmentID, ref NetSegment data, ref ulong valid, float minX, float minZ, float maxX, float maxZ)
	{
		// A block held in any of the segment's four block slots is never cut by that segment.
		if (data.m_blockStartLeft == blockID || data.m_blockStartRight == blockID)
		{
			return;
		}
		if (data.m_blockEndLeft == blockID || data.m_blockEndRight == blockID)
		{
			return;
		}
		NetInfo info = data.Info;
		if (!info.m_canCollide)
		{
			return;
		}
		float halfWidth = Mathf.Max(0.9f, info.m_netAI.GetCollisionHalfWidth());
		NetManager instance = Singleton<NetManager>.instance;
		Bezier3 bezier = default(Bezier3);
		bezier.a = instance.m_nodes.m_buffer[data.m_startNode].m_position;
		bezier.d = instance.m_nodes.m_buffer[data.m_endNode].m_position;
		// Rebuilds the curve's inner control points from the node positions and end directions,
		// then works in XZ only.
		NetSegment.CalculateMiddlePoints(bezier.a, data.m_startDirection, bezier.d, data.m_endDirection, true, true, out bezier.b, out bezier.c);
		Bezier2 bezierXZ = Bezier2.XZ(bezier);
		Vector2 boundsMin = bezierXZ.Min() + new Vector2(-halfWidth, -halfWidth);
		Vector2 boundsMax = bezierXZ.Max() + new Vector2(halfWidth, halfWidth);
		// Segments whose bounding box, widened by halfWidth, misses the block's box are skipped.
		if (boundsMin.x <= maxX && boundsMin.y <= maxZ && minX <= boundsMax.x && minZ <= boundsMax.y)
		{
			int rowCount = RowCount;
			Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
			Vector2 zDir = new Vector2(xDir.y, -xDir.x);
			Vector2 center = VectorUtils.XZ(m_position);
			// blockQuad runs from -4 to +4 cells along xDir, twice the block's own -4..0 depth. It
			// serves as a coarse gate before OverlapQuad.
			Quad2 blockQuad = new Quad2();
			blockQuad.a = center - 4f * xDir - 4f * zDir;
			blockQuad.b = center + 4f * xDir - 4f * zDir;
			blockQuad.c = center + 4f * xDir + (rowCount - 4) * zDir;
			blockQuad.d = center - 4f * xDir + (rowCount - 4) * zDir;
			int stepCount = 8;
			float startT;
			float endT;
			info.m_netAI.GetTerrainModifyRange(out startT, out endT);
			// Sampling moves halfway toward each end from the terrain-modify range. Example: a
			// range of 0.2..0.8 becomes 0.1..0.9, while 0..1 stays 0..1.
			startT *= 0.5f;
			endT = 1f - (1f - endT) * 0.5f;
			float t = startT;
			Vector2 position = bezierXZ.Position(t);
			Vector2 normal = bezierXZ.Tangent(t);
			// normal is perpendicular to the tangent with length halfWidth, so position ± normal
			// gives the two edges of the surface.
			normal = new Vector2(-normal.y, normal.x).normalized * halfWidth;
			Quad2 segmentQuad = default(Quad2);
			segmentQuad.a = position + normal;
			segmentQuad.d = position - normal;
			float radius = info.m_netAI.GetEndRadius();
			// A start cap is added only when ends are clipped, the end radius is nonzero, sampling
			// starts exactly at t = 0, and the start node is an end, bend or junction.
			if (info.m_clipSegmentEnds && radius != 0f && startT == 0f && (instance.m_nodes.m_buffer[data.m_startNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Bend | NetNode.Flags.Junction)) != NetNode.Flags.None)
			{
				Vector2 capLeft;
				// The terms in radius / halfWidth step backwards along the curve, against the
				// tangent, by a multiple of radius. The cap reaches 0.6 of the radius at 0.8 of
				// the width, and the tip reaches the full radius at 0.3 of the width, which tapers
				// the end.
				capLeft.x = position.x + normal.x * 0.8f - normal.y * 0.6f * radius / halfWidth;
				capLeft.y = position.y + normal.y * 0.8f + normal.x * 0.6f * radius / halfWidth;
				Vector2 capRight;
				capRight.x = position.x - normal.x * 0.8f - normal.y * 0.6f * radius / halfWidth;
				capRight.y = position.y - normal.y * 0.8f + normal.x * 0.6f * radius / halfWidth;
				Vector2 tipLeft;
				tipLeft.x = position.x + normal.x * 0.3f - normal.y * radius / halfWidth;
				tipLeft.y = position.y + normal.y * 0.3f + normal.x * radius / halfWidth;
				Vector2 tipRight;
				tipRight.x = position.x - normal.x * 0.3f - normal.y * radius / halfWidth;
				tipRight.y = position.y - normal.y * 0.3f + normal.x * radius / halfWidth;
				Quad2 capQuad = new Quad2(segmentQuad.a, segmentQuad.d, capRight, capLeft);
				Quad2 tipQuad = new Quad2(capLeft, capRight, tipRight, tipLeft);
				Vector2 capMin = capQuad.Min();
				Vector2 capMax = capQuad.Max();
				Vector2 tipMin = tipQuad.Min();
				Vector2 tipMax = tipQuad.Max();
				// Each extra quad must pass the box gate and touch blockQuad before its cells are
				// cleared.
				if (capMin.x <= maxX && capMin.y <= maxZ && minX <= capMax.x && minZ <= capMax.y && blockQuad.Intersect(capQuad))
				{
					valid &= ~OverlapQuad(capQuad);
				}
				if (tipMin.x <= maxX && tipMin.y <= maxZ && minX <= tipMax.x && minZ <= tipMax.y && blockQuad.Intersect(tipQuad))
				{
					valid &= ~OverlapQuad(tipQuad);
				}
			}
			// Walks eight steps. Each step's edge points close the current quad and then become
			// the near side of the next, so the quads chain without gaps.
			for (int i = 1; i <= stepCount; i++)
			{
				t = startT + (endT - startT) * i / stepCount;
				position = bezierXZ.Position(t);
				normal = bezierXZ.Tangent(t);
				normal = new Vector2(-normal.y, normal.x).normalized * halfWidth;
				segmentQuad.b = position + normal;
				segmentQuad.c = position - normal;
				Vector2 segmentMin = segmentQuad.Min();
				Vector2 segmentMax = segmentQuad.Max();
				if (segmentMin.x <= maxX && segmentMin.y <= maxZ && minX <= segmentMax.x && minZ <= segmentMax.y && blockQuad.Intersect(segmentQuad))
				{
					valid &= ~OverlapQuad(segmentQuad);
				}
				segmentQuad.a = segmentQuad.b;
				segmentQuad.d = segmentQuad.c;
			}
			// Mirror of the start cap at the end node, built from the last sample. Here the
			// offsets go forward along the tangent.
			if (info.m_clipSegmentEnds && radius != 0f && endT == 1f && (instance.m_nodes.m_buffer[data.m_endNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Bend | NetNode.Flags.Junction)) != NetNode.Flags.None)
			{
				Vector2 capLeft;
				capLeft.x = position.x + normal.x * 0.8f + normal.y * 0.6f * radius / halfWidth;
				capLeft.y = position.y + normal.y * 0.8f - normal.x * 0.6f * radius / halfWidth;
				Vector2 capRight;
				capRight.x = position.x - normal.x * 0.8f + normal.y * 0.6f * radius / halfWidth;
				capRight.y = position.y - normal.y * 0.8f - normal.x * 0.6f * radius / halfWidth;
				Vector2 tipLeft;
				tipLeft.x = position.x + normal.x * 0.3f + normal.y * radius / halfWidth;
				tipLeft.y = position.y + normal.y * 0.3f - normal.x * radius / halfWidth;
				Vector2 tipRight;
				tipRight.x = position.x - normal.x * 0.3f + normal.y * radius / halfWidth;
				tipRight.y = position.y - normal.y * 0.3f - normal.x * radius / halfWidth;
				Quad2 capQuad = new Quad2(segmentQuad.a, capLeft, capRight, segmentQuad.d);
				Quad2 tipQuad = new Quad2(capLeft, tipLeft, tipRight, capRight);
				Vector2 capMin = capQuad.Min();
				Vector2 capMax = capQuad.Max();
				Vector2 tipMin = tipQuad.Min();
				Vector2 tipMax = tipQuad.Max();
				if (capMin.x <= maxX && capMin.y <= maxZ && minX <= capMax.x && minZ <= capMax.y && blockQuad.Intersect(capQuad))
				{
					valid &= ~OverlapQuad(capQuad);
				}
				if (tipMin.x <= maxX && tipMin.y <= maxZ && minX <= tipMax.x && minZ <= tipMax.y && blockQuad.Intersect(tipQuad))
				{
					valid &= ~OverlapQuad(tipQuad);
				}
			}
		}
	}

	/// <summary>
	/// Recomputes m_valid from scratch for a live block. It starts with every bit set, drops cells
	/// on steep ground or outside the game area, cuts cells under nearby colliding segments, and
	/// then applies the column cascade. It also zeroes m_shared, which only CalculateBlock2 fills
	/// again.
	/// </summary>
	public void CalculateBlock1(ushort blockID)
	{
		if ((m_flags & (FLAG_CREATED | FLAG_DELETED)) != FLAG_CREATED)
		{
			return;
		}
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 center = VectorUtils.XZ(m_position);
		// quad is the block's own footprint: 4 cells deep and RowCount rows long.
		Quad2 quad = default(Quad2);
		quad.a = center - 4f * xDir - 4f * zDir;
		quad.b = center + 0f * xDir - 4f * zDir;
		quad.c = center + 0f * xDir + (rowCount - 4) * zDir;
		quad.d = center - 4f * xDir + (rowCount - 4) * zDir;
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		NetManager instance = Singleton<NetManager>.instance;
		// The segment grid has 270 cells of 64 units, with index 135 at the origin. The box is
		// widened by 64 so nearby segments are also visited. Example: min.x = 100 gives (36 / 64)
		// + 135 = 135.56, truncated to 135.
		int minGridX = Mathf.Max((int)(((min.x - 64f) / 64f) + 135f), 0);
		int minGridZ = Mathf.Max((int)(((min.y - 64f) / 64f) + 135f), 0);
		int maxGridX = Mathf.Min((int)(((max.x + 64f) / 64f) + 135f), 269);
		int maxGridZ = Mathf.Min((int)(((max.y + 64f) / 64f) + 135f), 269);
		ulong valid = ulong.MaxValue;
		// One test of the whole footprint decides whether per-cell area tests are needed at all.
		bool outOfArea = Singleton<GameAreaManager>.instance.QuadOutOfArea(quad);
		for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
		{
			Vector2 rowCenter = (rowIndex - 3.5f) * zDir;
			Vector2 rowStart = (rowIndex - 3.9f) * zDir;
			Vector2 rowEnd = (rowIndex - 3.1f) * zDir;
			// The reference height is sampled one cell beyond column 0's outer edge, on the row's
			// center line.
			Vector2 edgePosition = center + rowCenter - 5f * xDir;
			float edgeHeight = Singleton<TerrainManager>.instance.SampleRawHeightSmooth(VectorUtils.X_Y(edgePosition));
			for (int columnIndex = 0; columnIndex < COLUMN_COUNT; columnIndex++)
			{
				Vector2 columnStart = (columnIndex - 3.9f) * xDir;
				Vector2 columnEnd = (columnIndex - 3.1f) * xDir;
				Vector2 cellPosition = center + rowCenter + columnEnd;
				// Height is sampled at the cell's columnEnd edge. Example: an edge height of 40
				// and a cell height of 49 differ by 9, which is more than 8, so that cell is
				// dropped.
				float cellHeight = Singleton<TerrainManager>.instance.SampleRawHeightSmooth(VectorUtils.X_Y(cellPosition));
				if (Mathf.Abs(cellHeight - edgeHeight) > 8f)
				{
					valid &= ~((ulong)1 << ((rowIndex << 3) | columnIndex));
				}
				else if (outOfArea)
				{
					// Each cell's own square is tested only when part of the footprint lies
					// outside the game area.
					Quad2 cellQuad = default(Quad2);
					cellQuad.a = center + columnStart + rowStart;
					cellQuad.b = center + columnEnd + rowStart;
					cellQuad.c = center + columnEnd + rowEnd;
					cellQuad.d = center + columnStart + rowEnd;
					if (Singleton<GameAreaManager>.instance.QuadOutOfArea(cellQuad))
					{
						valid &= ~((ulong)1 << ((rowIndex << 3) | columnIndex));
					}
				}
			}
		}
		for (int segmentY = minGridZ; segmentY <= maxGridZ; segmentY++)
		{
			for (int segmentX = minGridX; segmentX <= maxGridX; segmentX++)
			{
				// Walks the linked list of segments stored in this grid cell, checking only
				// segments on the default layer.
				ushort segmentID = instance.m_segmentGrid[segmentY * 270 + segmentX];
				int safetyLimit = 0;
				while (segmentID != 0)
				{
					NetInfo info = instance.m_segments.m_buffer[segmentID].Info;
					if (info.m_class.m_layer == ItemClass.Layer.Default)
					{
						ushort startNode = instance.m_segments.m_buffer[segmentID].m_startNode;
						ushort endNode = instance.m_segments.m_buffer[segmentID].m_endNode;
						Vector3 startPosition = instance.m_nodes.m_buffer[startNode].m_position;
						Vector3 endPosition = instance.m_nodes.m_buffer[endNode].m_position;
						// The largest of the four signed gaps is negative only when the node lies
						// inside the block's box widened by 64 on every side. A segment is tested
						// when either of its nodes passes. Example: for a box with x from 100 to
						// 132, a node at x 60 gives 100 - 64 - 60 = -24 on that side.
						float dist1 = Mathf.Max(Mathf.Max(min.x - 64f - startPosition.x, min.y - 64f - startPosition.z), Mathf.Max(startPosition.x - max.x - 64f, startPosition.z - max.y - 64f));
						float dist2 = Mathf.Max(Mathf.Max(min.x - 64f - endPosition.x, min.y - 64f - endPosition.z), Mathf.Max(endPosition.x - max.x - 64f, endPosition.z - max.y - 64f));
						if (dist1 < 0f || dist2 < 0f)
						{
							CalculateImplementation1(blockID, segmentID, ref instance.m_segments.m_buffer[segmentID], ref valid, min.x, min.y, max.x, max.y);
						}
					}
					segmentID = instance.m_segments.m_buffer[segmentID].m_nextGridSegment;
					// Guards against a corrupted list: after 36864 links, an error is logged and
					// this grid cell is abandoned.
					if (++safetyLimit >= 36864)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// Seven passes. Each pass keeps a masked bit only if the bit one position lower is also
		// set, then moves the mask up one bit, so a cleared bit in turn clears the masked bits
		// above it. In the (row << 3) | column layout, "up" means toward higher columns.
		ulong mask = 144680345676153346ul;
		for (int i = 0; i < 7; i++)
		{
			valid = (valid & ~mask) | (valid & (valid << 1) & mask);
			mask <<= 1;
		}
		m_valid = valid;
		m_shared = 0;
	}

	/// <summary>
	/// Settles the cells that this block and other both cover. It updates this block's valid and
	/// shared masks, and other's m_valid, m_shared and zones through the ref. Coinciding aligned
	/// cells become shared, while merely overlapping cells are removed from the loser. Zones are
	/// also copied into unzoned cells within 6 units.
	/// </summary>
	private void CalculateImplementation2(ushort blockID, ref ZoneBlock other, ref ulong valid, ref ulong shared, float minX, float minZ, float maxX, float maxZ)
	{
		if ((other.m_flags & FLAG_CREATED) == 0)
		{
			return;
		}
		// Blocks whose positions are 92 or more units apart on either axis are not compared.
		if (Mathf.Abs(other.m_position.x - m_position.x) >= 92f || Mathf.Abs(other.m_position.z - m_position.z) >= 92f)
		{
			return;
		}
		// A deleted other can still hand its zoning to this block, but it never wins cells, never
		// has its masks changed and never receives zoning.
		bool otherDeleted = (other.m_flags & FLAG_DELETED) != 0;
		int rowCount = RowCount;
		int otherRowCount = other.RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 otherXDir = new Vector2(Mathf.Cos(other.m_angle), Mathf.Sin(other.m_angle)) * 8f;
		Vector2 otherZDir = new Vector2(otherXDir.y, -otherXDir.x);
		Vector2 otherCenter = VectorUtils.XZ(other.m_position);
		Quad2 otherQuad = default(Quad2);
		otherQuad.a = otherCenter - 4f * otherXDir - 4f * otherZDir;
		otherQuad.b = otherCenter + 0f * otherXDir - 4f * otherZDir;
		otherQuad.c = otherCenter + 0f * otherXDir + (otherRowCount - 4) * otherZDir;
		otherQuad.d = otherCenter - 4f * otherXDir + (otherRowCount - 4) * otherZDir;
		Vector2 otherMin = otherQuad.Min();
		Vector2 otherMax = otherQuad.Max();
		if (otherMin.x <= maxX && otherMin.y <= maxZ && minX <= otherMax.x && minZ <= otherMax.y)
		{
			Vector2 center = VectorUtils.XZ(m_position);
			Quad2 blockQuad = default(Quad2);
			blockQuad.a = center - 4f * xDir - 4f * zDir;
			blockQuad.b = center + 0f * xDir - 4f * zDir;
			blockQuad.c = center + 0f * xDir + (rowCount - 4) * zDir;
			blockQuad.d = center - 4f * xDir + (rowCount - 4) * zDir;
			if (blockQuad.Intersect(otherQuad))
			{
				for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
				{
					// Rows are inset by 0.01 of a cell, so rows that only touch other's outline
					// are skipped.
					Vector2 rowStart = (rowIndex - 3.99f) * zDir;
					Vector2 rowEnd = (rowIndex - 3.01f) * zDir;
					blockQuad.a = center - 4f * xDir + rowStart;
					blockQuad.b = center + 0f * xDir + rowStart;
					blockQuad.c = center + 0f * xDir + rowEnd;
					blockQuad.d = center - 4f * xDir + rowEnd;
					if (!blockQuad.Intersect(otherQuad))
					{
						continue;
					}
					// The column loop stops at the first cell in the row that is already invalid.
					for (int columnIndex = 0; columnIndex < COLUMN_COUNT && (valid & (ulong)1 << (rowIndex << 3 | columnIndex)) != 0; columnIndex++)
					{
						Vector2 columnStart = (columnIndex - 3.99f) * xDir;
						Vector2 columnEnd = (columnIndex - 3.01f) * xDir;
						Vector2 cellCenter = center + (columnEnd + columnStart + rowEnd + rowStart) * 0.5f;
						// The cell center must lie inside other's outline grown by one cell on
						// every side.
						if (!Quad2.Intersect(otherQuad.a - otherXDir - otherZDir, otherQuad.b + otherXDir - otherZDir, otherQuad.c + otherXDir + otherZDir, otherQuad.d - otherXDir + otherZDir, cellCenter))
						{
							continue;
						}
						Quad2 cellQuad = default(Quad2);
						cellQuad.a = center + columnStart + rowStart;
						cellQuad.b = center + columnEnd + rowStart;
						cellQuad.c = center + columnEnd + rowEnd;
						cellQuad.d = center + columnStart + rowEnd;
						bool keep = true;
						bool isShared = false;
						for (int rowIndex2 = 0; rowIndex2 < otherRowCount && keep; rowIndex2++)
						{
							Vector2 otherRowStart = (rowIndex2 - 3.99f) * otherZDir;
							Vector2 otherRowEnd = (rowIndex2 - 3.01f) * otherZDir;
							for (int columnIndex2 = 0; columnIndex2 < COLUMN_COUNT && keep; columnIndex2++)
							{
								// Only other's cells that are valid and not shared take part.
								if (((ulong)(other.m_valid & ~other.m_shared) & (ulong)1 << (rowIndex2 << 3 | columnIndex2)) == 0)
								{
									continue;
								}
								Vector2 otherColumnStart = (columnIndex2 - 3.99f) * otherXDir;
								Vector2 otherColumnEnd = (columnIndex2 - 3.01f) * otherXDir;
								Vector2 otherCellCenter = otherCenter + (otherColumnEnd + otherColumnStart + otherRowEnd + otherRowStart) * 0.5f;
								float distanceSq = Vector2.SqrMagnitude(otherCellCenter - cellCenter);
								// Centers 12 or more units apart (1.5 cells) are not compared.
								if (distanceSq >= 144f)
								{
									continue;
								}
								if (!otherDeleted)
								{
									// A fractional part near 0 or 1 means the two angles differ by
									// a whole multiple of the step this multiplier sets, and the
									// blocks count as aligned.
									float angleDiff = Mathf.Abs(other.m_angle - m_angle) * 0.63661975f;
									angleDiff -= Mathf.Floor(angleDiff);
									// Same center and aligned: the duplicate is marked shared
									// rather than removed. The lower column keeps the cell, and on
									// equal columns the lower m_buildIndex keeps it. Example: this
									// block's column 0 against other's column 1 marks other's cell
									// shared.
									if (distanceSq < 0.01f && (angleDiff < 0.01f || angleDiff > 0.99f))
									{
										if (columnIndex < columnIndex2 || (columnIndex == columnIndex2 && m_buildIndex < other.m_buildIndex))
										{
											other.m_shared |= (ulong)1 << (rowIndex2 << 3 | columnIndex2);
										}
										else
										{
											isShared = true;
										}
									}
									else
									{
										Quad2 otherCellQuad = default(Quad2);
										otherCellQuad.a = otherCenter + otherColumnStart + otherRowStart;
										otherCellQuad.b = otherCenter + otherColumnEnd + otherRowStart;
										otherCellQuad.c = otherCenter + otherColumnEnd + otherRowEnd;
										otherCellQuad.d = otherCenter + otherColumnStart + otherRowEnd;
										// Otherwise, cells whose inset squares intersect compete.
										// A column 0–1 cell beats a column 2–3 cell, and within
										// the same group the lower m_buildIndex wins. When this
										// side loses, keep becomes false; when other loses, its
										// m_valid bit is cleared.
										if (cellQuad.Intersect(otherCellQuad))
										{
											if ((columnIndex2 >= 4 && columnIndex >= 4) || (columnIndex2 < 4 && columnIndex < 4))
											{
												if ((columnIndex2 >= 2 && columnIndex >= 2) || (columnIndex2 < 2 && columnIndex < 2))
												{
													if (m_buildIndex < other.m_buildIndex)
													{
														other.m_valid &= ~((ulong)1 << (rowIndex2 << 3 | columnIndex2));
													}
													else
													{
														keep = false;
													}
												}
												else if (columnIndex2 < 2)
												{
													keep = false;
												}
												else
												{
													other.m_valid &= ~((ulong)1 << (rowIndex2 << 3 | columnIndex2));
												}
											}
											else if (columnIndex2 < 4)
											{
												keep = false;
											}
											else
											{
												other.m_valid &= ~((ulong)1 << (rowIndex2 << 3 | columnIndex2));
											}
										}
									}
								}
								// Zoning flows between centers closer than 6 units. An unzoned
								// cell here takes other's zone; otherwise an unzoned, live other
								// takes this block's zone.
								if (distanceSq < 36f && columnIndex < 4 && columnIndex2 < 4)
								{
									ItemClass.Zone zone = GetZone(columnIndex, rowIndex);
									ItemClass.Zone otherZone = other.GetZone(columnIndex2, rowIndex2);
									if (zone == ItemClass.Zone.Unzoned)
									{
										SetZone(columnIndex, rowIndex, otherZone);
									}
									else if (otherZone == ItemClass.Zone.Unzoned && !otherDeleted)
									{
										other.SetZone(columnIndex2, rowIndex2, zone);
									}
								}
							}
						}
						// A lost cell is dropped, and the rest of this row is not checked against
						// other.
						if (!keep)
						{
							valid &= ~((ulong)1 << (rowIndex << 3 | columnIndex));
							break;
						}
						// A single coinciding match with an older or lower-column cell is enough
						// to mark this cell shared.
						if (isShared)
						{
							shared |= (ulong)1 << (rowIndex << 3 | columnIndex);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Refines the m_valid left by CalculateBlock1. It compares this block with every cached block
	/// and every block in nearby zone grid cells, then reapplies the cascade and stores the new
	/// shared mask. Other blocks are changed in place through CalculateImplementation2.
	/// </summary>
	public void CalculateBlock2(ushort blockID)
	{
		if ((m_flags & (FLAG_CREATED | FLAG_DELETED)) != FLAG_CREATED)
		{
			return;
		}
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 center = VectorUtils.XZ(m_position);
		Vector2 corner1 = center - 4f * xDir - 4f * zDir;
		Vector2 corner2 = center + 0f * xDir - 4f * zDir;
		Vector2 corner3 = center + 0f * xDir + (rowCount - 4) * zDir;
		Vector2 corner4 = center - 4f * xDir + (rowCount - 4) * zDir;
		// Bounding box of the footprint, taken as the mins and maxes of the four corners.
		float minX = Mathf.Min(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner3.x, corner4.x));
		float minZ = Mathf.Min(Mathf.Min(corner1.y, corner2.y), Mathf.Min(corner3.y, corner4.y));
		float maxX = Mathf.Max(Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner3.x, corner4.x));
		float maxZ = Mathf.Max(Mathf.Max(corner1.y, corner2.y), Mathf.Max(corner3.y, corner4.y));
		ulong valid = m_valid;
		ulong shared = 0;
		ZoneManager instance = Singleton<ZoneManager>.instance;
		// Cached blocks are compared first, then the grid neighbours.
		for (int i = 0; i < instance.m_cachedBlocks.m_size; i++)
		{
			CalculateImplementation2(blockID, ref instance.m_cachedBlocks.m_buffer[i], ref valid, ref shared, minX, minZ, maxX, maxZ);
		}
		// The zone grid has 150 cells of 64 units, with index 75 at the origin, and the box is
		// widened by 46. Example: minX = -1000 gives (-1046 / 64) + 75 = 58.66, truncated to 58.
		int minGridX = Mathf.Max((int)((minX - 46f) / 64f + 75f), 0);
		int minGridZ = Mathf.Max((int)((minZ - 46f) / 64f + 75f), 0);
		int maxGridX = Mathf.Min((int)((maxX + 46f) / 64f + 75f), 149);
		int maxGridZ = Mathf.Min((int)((maxZ + 46f) / 64f + 75f), 149);
		for (int gridZ = minGridZ; gridZ <= maxGridZ; gridZ++)
		{
			for (int gridX = minGridX; gridX <= maxGridX; gridX++)
			{
				ushort otherID = instance.m_zoneGrid[gridZ * 150 + gridX];
				int safetyLimit = 0;
				while (otherID != 0)
				{
					Vector3 position = instance.m_blocks.m_buffer[otherID].m_position;
					// The gap is negative only when the other block's position lies inside the
					// widened box. The block itself is skipped by ID.
					float distance = Mathf.Max(Mathf.Max(minX - 46f - position.x, minZ - 46f - position.z), Mathf.Max(position.x - maxX - 46f, position.z - maxZ - 46f));
					if (distance < 0f && otherID != blockID)
					{
						CalculateImplementation2(blockID, ref instance.m_blocks.m_buffer[otherID], ref valid, ref shared, minX, minZ, maxX, maxZ);
					}
					otherID = instance.m_blocks.m_buffer[otherID].m_nextGridBlock;
					if (++safetyLimit >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// Same cascade as in CalculateBlock1, because cells may have been removed here too.
		ulong mask = 144680345676153346ul;
		for (int i = 0; i < 7; i++)
		{
			valid = (valid & ~mask) | (valid & (valid << 1) & mask);
			mask <<= 1;
		}
		m_valid = valid;
		m_shared = shared;
	}

	/// <summary>
	/// Adds the cells a building's footprint covers to occupied1. When the building's AI clears
	/// zoning, they go to occupied2 instead and their zones are wiped. The footprint is width by
	/// length cells around the building position. It is shrunk by 0.8 units per side for roadside
	/// and pathside placement, and scaled by 0.7 for circular buildings.
	/// </summary>
	private void CalculateImplementation3(ushort blockID, BuildingInfo info, ref Building building, ref ulong occupied1, ref ulong occupied2, ref ulong zone1, ref ulong zone2, float minX, float minZ, float maxX, float maxZ)
	{
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		int width = building.Width;
		int length = building.Length;
		Vector2 buildingXDir = new Vector2(Mathf.Cos(building.m_angle), Mathf.Sin(building.m_angle));
		Vector2 buildingZDir = new Vector2(buildingXDir.y, -buildingXDir.x);
		if (info.m_placementMode == BuildingInfo.PlacementMode.Roadside || info.m_placementMode == BuildingInfo.PlacementMode.PathsideOrGround)
		{
			// Example: a width of 2 gives a half-extent of 8 units, or 7.2 for a roadside
			// building.
			buildingXDir *= width * 4f - 0.8f;
			buildingZDir *= length * 4f - 0.8f;
		}
		else
		{
			buildingXDir *= width * 4f;
			buildingZDir *= length * 4f;
		}
		if (info.m_circular)
		{
			buildingXDir *= 0.7f;
			buildingZDir *= 0.7f;
		}
		Vector2 buildingCenter = VectorUtils.XZ(building.m_position);
		Quad2 buildingQuad = default(Quad2);
		buildingQuad.a = buildingCenter - buildingXDir - buildingZDir;
		buildingQuad.b = buildingCenter + buildingXDir - buildingZDir;
		buildingQuad.c = buildingCenter + buildingXDir + buildingZDir;
		buildingQuad.d = buildingCenter - buildingXDir + buildingZDir;
		Vector2 buildingMin = buildingQuad.Min();
		Vector2 buildingMax = buildingQuad.Max();
		if (buildingMin.x <= maxX && buildingMin.y <= maxZ && minX <= buildingMax.x && minZ <= buildingMax.y)
		{
			Vector2 center = VectorUtils.XZ(m_position);
			Quad2 blockQuad = default(Quad2);
			blockQuad.a = center - 4f * xDir - 4f * zDir;
			blockQuad.b = center + 0f * xDir - 4f * zDir;
			blockQuad.c = center + 0f * xDir + (rowCount - 4) * zDir;
			blockQuad.d = center - 4f * xDir + (rowCount - 4) * zDir;
			// Coarse test against the block's footprint before calling OverlapQuad.
			if (!blockQuad.Intersect(buildingQuad))
			{
				return;
			}
			ulong overlap = OverlapQuad(buildingQuad);
			if (info.m_buildingAI.ClearOccupiedZoning())
			{
				occupied2 |= overlap;
				// Each overlapped cell bit is moved to its zone-nibble position and widened to
				// four bits by the two OR-shifts. The first mask clears nibbles in zone1 and the
				// second clears nibbles in zone2.
				ulong zoneMask = (overlap & 72340172838076673ul) | ((overlap & 144680345676153346ul) << 3);
				zoneMask |= zoneMask << 1;
				zoneMask |= zoneMask << 2;
				zone1 &= ~zoneMask;
				zoneMask = ((overlap & 289360691352306692ul) >> 2) | ((overlap & 578721382704613384ul) << 1);
				zoneMask |= zoneMask << 1;
				zoneMask |= zoneMask << 2;
				zone2 &= ~zoneMask;
			}
			else
			{
				occupied1 |= overlap;
			}
		}
	}

	/// <summary>
	/// Rebuilds both occupied masks from zero and trims the zones under zoning-clearing buildings,
	/// scanning the building grid around the block.
	/// </summary>
	public void CalculateBlock3(ushort blockID)
	{
		if ((m_flags & (FLAG_CREATED | FLAG_DELETED)) != FLAG_CREATED)
		{
			return;
		}
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 center = VectorUtils.XZ(m_position);
		Vector2 corner1 = center - 4f * xDir - 4f * zDir;
		Vector2 corner2 = center + 0f * xDir - 4f * zDir;
		Vector2 corner3 = center + 0f * xDir + (rowCount - 4) * zDir;
		Vector2 corner4 = center - 4f * xDir + (rowCount - 4) * zDir;
		float minX = Mathf.Min(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner3.x, corner4.x));
		float minZ = Mathf.Min(Mathf.Min(corner1.y, corner2.y), Mathf.Min(corner3.y, corner4.y));
		float maxX = Mathf.Max(Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner3.x, corner4.x));
		float maxZ = Mathf.Max(Mathf.Max(corner1.y, corner2.y), Mathf.Max(corner3.y, corner4.y));
		BuildingManager instance = Singleton<BuildingManager>.instance;
		// The building grid has 270 cells of 64 units and is widened by 72, the largest reach used
		// below.
		int minGridX = Mathf.Max((int)((minX - 72f) / 64f + 135f), 0);
		int minGridZ = Mathf.Max((int)((minZ - 72f) / 64f + 135f), 0);
		int maxGridX = Mathf.Min((int)((maxX + 72f) / 64f + 135f), 269);
		int maxGridZ = Mathf.Min((int)((maxZ + 72f) / 64f + 135f), 269);
		ulong occupied1 = 0;
		ulong occupied2 = 0;
		// Zones start from the stored values, so only cells under clearing buildings change.
		ulong zone1 = m_zone1;
		ulong zone2 = m_zone2;
		for (int gridZ = minGridZ; gridZ <= maxGridZ; gridZ++)
		{
			for (int gridX = minGridX; gridX <= maxGridX; gridX++)
			{
				ushort buildingID = instance.m_buildingGrid[gridZ * 270 + gridX];
				int safetyLimit = 0;
				while (buildingID != 0)
				{
					instance.m_buildings.m_buffer[buildingID].GetInfoWidthLength(out var info, out var width, out var length);
					if (info.m_class.m_layer == ItemClass.Layer.Default)
					{
						Vector3 position = instance.m_buildings.m_buffer[buildingID].m_position;
						// A building is considered when its position lies within min(72, (width +
						// length) * 4) of the block's box. Example: a 2 by 3 building reaches 20
						// units, while 10 by 10 is capped at 72.
						float range = Mathf.Min(72f, (width + length) * 4f);
						float distance = Mathf.Max(Mathf.Max(minX - range - position.x, minZ - range - position.z), Mathf.Max(position.x - maxX - range, position.z - maxZ - range));
						if (distance < 0f)
						{
							CalculateImplementation3(blockID, info, ref instance.m_buildings.m_buffer[buildingID], ref occupied1, ref occupied2, ref zone1, ref zone2, minX, minZ, maxX, maxZ);
						}
					}
					buildingID = instance.m_buildings.m_buffer[buildingID].m_nextGridBuilding;
					if (++safetyLimit >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		m_occupied1 = occupied1;
		m_occupied2 = occupied2;
		m_zone1 = zone1;
		m_zone2 = zone2;
	}

	/// <summary>
	/// Asks the terrain and building managers to refresh the block's bounding box. It also notifies
	/// the district manager when a zone changed since the last call, then clears FLAG_TYPECHANGED.
	/// Unlike the Calculate steps, it runs for deleted blocks as long as FLAG_CREATED is set.
	/// </summary>
	public void UpdateBlock(ushort blockID)
	{
		if ((m_flags & FLAG_CREATED) == 0)
		{
			return;
		}
		int rowCount = RowCount;
		Vector3 xDir = new Vector3(Mathf.Cos(m_angle), 0f, Mathf.Sin(m_angle)) * 8f;
		Vector3 zDir = new Vector3(xDir.z, 0f, 0f - xDir.x);
		Vector3 corner1 = m_position - 4f * xDir - 4f * zDir;
		Vector3 corner2 = m_position + 0f * xDir - 4f * zDir;
		Vector3 corner3 = m_position + 0f * xDir + (rowCount - 4) * zDir;
		Vector3 corner4 = m_position - 4f * xDir + (rowCount - 4) * zDir;
		float minX = Mathf.Min(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner3.x, corner4.x));
		float minZ = Mathf.Min(Mathf.Min(corner1.z, corner2.z), Mathf.Min(corner3.z, corner4.z));
		float maxX = Mathf.Max(Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner3.x, corner4.x));
		float maxZ = Mathf.Max(Mathf.Max(corner1.z, corner2.z), Mathf.Max(corner3.z, corner4.z));
		TerrainModify.UpdateArea(minX, minZ, maxX, maxZ, false, false, true);
		Singleton<BuildingManager>.instance.ZonesUpdated(minX, minZ, maxX, maxZ);
		if ((m_flags & FLAG_TYPECHANGED) != 0)
		{
			m_flags &= ~FLAG_TYPECHANGED;
			Singleton<DistrictManager>.instance.ZonesUpdated(ref this);
		}
	}

	public void RefreshZoning(ushort blockID)
	{
		// Occupancy and zone trimming come first, so the updates UpdateBlock sends see the new
		// masks.
		CalculateBlock3(blockID);
		UpdateBlock(blockID);
	}

	/// <summary>
	/// Returns the smaller of minDistanceSq and the squared horizontal distance from point to the
	/// nearest valid cell center. A shared cell counts 16 farther, because offset.y is set to 4 and
	/// any height difference is dropped. Example: a shared cell 3 units away scores 9 + 16 = 25.
	/// </summary>
	public float PointDistanceSq(Vector3 point, float minDistanceSq)
	{
		int rowCount = RowCount;
		Vector3 xDir = new Vector3(Mathf.Cos(m_angle), 0f, Mathf.Sin(m_angle)) * 8f;
		Vector3 zDir = new Vector3(xDir.z, 0f, 0f - xDir.x);
		// Points outside the footprint's box, widened by the current best distance, cannot improve
		// it and skip the cell loop.
		float distance = Mathf.Sqrt(minDistanceSq);
		Vector3 corner1 = m_position - 4f * xDir - 4f * zDir;
		Vector3 corner2 = m_position + 0f * xDir - 4f * zDir;
		Vector3 corner3 = m_position + 0f * xDir + (rowCount - 4) * zDir;
		Vector3 corner4 = m_position - 4f * xDir + (rowCount - 4) * zDir;
		float minX = Mathf.Min(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner3.x, corner4.x)) - distance;
		float minZ = Mathf.Min(Mathf.Min(corner1.z, corner2.z), Mathf.Min(corner3.z, corner4.z)) - distance;
		float maxX = Mathf.Max(Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner3.x, corner4.x)) + distance;
		float maxZ = Mathf.Max(Mathf.Max(corner1.z, corner2.z), Mathf.Max(corner3.z, corner4.z)) + distance;
		if (point.x <= maxX && point.z <= maxZ && minX <= point.x && minZ <= point.z)
		{
			for (int row = 0; row < rowCount; row++)
			{
				Vector3 rowOffset = m_position - point + (row - 3.5f) * zDir;
				for (int column = 0; column < COLUMN_COUNT; column++)
				{
					if (((ulong)m_valid & (ulong)1 << (row << 3 | column)) != 0)
					{
						Vector3 columnOffset = (column - 3.5f) * xDir;
						Vector3 offset = rowOffset + columnOffset;
						if (((ulong)m_shared & (ulong)1 << (row << 3 | column)) != 0)
						{
							offset.y = 4f;
						}
						else
						{
							offset.y = 0f;
						}
						float sqrMagnitude = Vector3.SqrMagnitude(offset);
						if (sqrMagnitude < minDistanceSq)
						{
							minDistanceSq = sqrMagnitude;
						}
					}
				}
			}
		}
		return minDistanceSq;
	}

	/// <summary>
	/// Writes a 4-bit zone into the nibble at (z &lt;&lt; 3) | ((x &amp; 1) &lt;&lt; 2), in m_zone1
	/// for columns 0–1 or m_zone2 for columns 2–3. It raises FLAG_TYPECHANGED only when the word
	/// changes. Example: x = 3, z = 2 shifts by 20 into m_zone2. Columns 4 and up return false, and
	/// Distant is stored as Unzoned.
	/// </summary>
	public bool SetZone(int x, int z, ItemClass.Zone newZone)
	{
		if (newZone == ItemClass.Zone.Distant)
		{
			newZone = ItemClass.Zone.Unzoned;
		}
		int shift = (z << 3) | ((x & 1) << 2);
		ulong mask = ~((ulong)15 << shift);
		if (x < 2)
		{
			ulong zones = (m_zone1 & mask) | ((ulong)newZone << shift);
			if (zones != m_zone1)
			{
				m_zone1 = zones;
				m_flags |= FLAG_TYPECHANGED;
				return true;
			}
		}
		else if (x < 4)
		{
			ulong zones = (m_zone2 & mask) | ((ulong)newZone << shift);
			if (zones != m_zone2)
			{
				m_zone2 = zones;
				m_flags |= FLAG_TYPECHANGED;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the same nibble SetZone writes; any column past 3 reports Distant.
	/// </summary>
	public ItemClass.Zone GetZone(int x, int z)
	{
		if (x >= COLUMN_COUNT)
		{
			return ItemClass.Zone.Distant;
		}
		int shift = (z << 3) | ((x & 1) << 2);
		if (x < 2)
		{
			return (ItemClass.Zone)((m_zone1 >> shift) & 15);
		}
		return (ItemClass.Zone)((m_zone2 >> shift) & 15);
	}

	/// <summary>
	/// Tests bit (z &lt;&lt; 3) | x of the matching occupied mask.
	/// </summary>
	public bool IsOccupied1(int x, int z)
	{
		return ((m_occupied1 >> ((z << 3) | x)) & 1) != 0;
	}

	public bool IsOccupied2(int x, int z)
	{
		return ((m_occupied2 >> ((z << 3) | x)) & 1) != 0;
	}

	/// <summary>
	/// When the block's box overlaps the given area, repaints its cells on the terrain as
	/// rectangles. Runs of rows with identical cells are merged, and within each run, consecutive
	/// columns with the same validity, occupancy and zone become one ApplyQuad call. Shared cells
	/// count as invalid. In the asset editor every cell is painted as ResidentialLow and zone
	/// differences are ignored.
	/// </summary>
	public void ZonesUpdated(ushort blockID, float minX, float minZ, float maxX, float maxZ)
	{
		if ((m_flags & (FLAG_CREATED | FLAG_DELETED)) != FLAG_CREATED)
		{
			return;
		}
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		Vector2 center = VectorUtils.XZ(m_position);
		Vector2 corner1 = center - 4f * xDir - 4f * zDir;
		Vector2 corner2 = center + 0f * xDir - 4f * zDir;
		Vector2 corner3 = center + 0f * xDir + (rowCount - 4) * zDir;
		Vector2 corner4 = center - 4f * xDir + (rowCount - 4) * zDir;
		float blockMinX = Mathf.Min(Mathf.Min(corner1.x, corner2.x), Mathf.Min(corner3.x, corner4.x));
		float blockMinZ = Mathf.Min(Mathf.Min(corner1.y, corner2.y), Mathf.Min(corner3.y, corner4.y));
		float blockMaxX = Mathf.Max(Mathf.Max(corner1.x, corner2.x), Mathf.Max(corner3.x, corner4.x));
		float blockMaxZ = Mathf.Max(Mathf.Max(corner1.y, corner2.y), Mathf.Max(corner3.y, corner4.y));
		if (!(blockMaxX < minX) && !(blockMinX > maxX) && !(blockMaxZ < minZ) && !(blockMinZ > maxZ))
		{
			bool assetEditor = (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None;
			Vector2 origin = center + xDir * 0.5f + zDir * 0.5f;
			ulong valid = m_valid & ~m_shared;
			ulong occupied = m_occupied1 | m_occupied2;
			for (int row = 0; row < rowCount; row++)
			{
				int startRow = row;
				Vector2 rowStart = (row - 4) * zDir;
				// Extends the run while the next row matches startRow in every column: the same
				// valid and occupied bits and, outside the asset editor, the same zone. Example:
				// if rows 0–2 are identical and row 3 differs, row stops at 2 and one strip covers
				// three rows.
				for (; row + 1 < rowCount; row++)
				{
					int column = 0;
					while (column < COLUMN_COUNT)
					{
						ulong bit = (ulong)1 << (startRow << 3 | column);
						ulong nextBit = (ulong)1 << (row + 1 << 3 | column);
						if (((valid & bit) != 0) == ((valid & nextBit) != 0) && ((occupied & bit) != 0) == ((occupied & nextBit) != 0))
						{
							if (!assetEditor)
							{
								if (GetZone(column, row + 1) != GetZone(column, startRow))
								{
									break;
								}
							}
							column++;
							continue;
						}
						break;
					}
					// A column below COLUMN_COUNT means the inner scan broke on a mismatch, so the
					// run ends; the outer loop's increment then moves to the next unmerged row.
					if (column < COLUMN_COUNT)
					{
						break;
					}
				}
				Vector2 rowEnd = (row - 3) * zDir;
				for (int column = 0; column < COLUMN_COUNT; column++)
				{
					ulong bit = (ulong)1 << (startRow << 3 | column);
					if ((valid & bit) != 0)
					{
						bool isOccupied = (occupied & bit) != 0;
						int startColumn = column;
						ItemClass.Zone zone = (assetEditor ? ItemClass.Zone.ResidentialLow : GetZone(column, startRow));
						Vector2 columnStart = (column - 4) * xDir;
						// Extends right while the next cell in startRow is valid, with the same
						// occupancy and zone; the column != 3 test stops at the last column.
						while (column != 3 && column + 1 < 8)
						{
							bit = (ulong)1 << (startRow << 3 | column + 1);
							if ((valid & bit) == 0)
							{
								break;
							}
							if (((occupied & bit) != 0) != isOccupied)
							{
								break;
							}
							if (!assetEditor)
							{
								if (GetZone(column + 1, startRow) != zone)
								{
									break;
								}
							}
							column++;
						}
						// The quad covers whole cells, with no inset, from startColumn to column
						// and from startRow to row. ApplyQuad also receives those bounds counted
						// back from 4.
						Vector2 columnEnd = (column - 3) * xDir;
						Vector2 p1 = center + columnStart + rowStart;
						Vector2 p2 = center + columnEnd + rowStart;
						Vector2 p3 = center + columnEnd + rowEnd;
						Vector2 p4 = center + columnStart + rowEnd;
						TerrainModify.ApplyQuad(p1, p2, p3, p4, zone, isOccupied, m_angle, origin, xDir, zDir, 4 - column, 4 - startColumn, 4 - row, 4 - startRow);
					}
				}
			}
		}
	}

	/// <summary>
	/// Records in xBuffer where other has free cells of the given zone lying on this block's grid
	/// near startPos. Entry zIndex + 6 covers lateral offsets -6..6 cells. Bits 0–6 mark free cells
	/// at depths 0–6 from the road, and bits from 16 up mark crossing road-front cells of other
	/// blocks.
	/// </summary>
	private void CheckBlock(ushort blockID, ushort otherID, ref ZoneBlock other, int[] xBuffer, ItemClass.Zone zone, Vector2 startPos, Vector2 xDir, Vector2 zDir, Quad2 quad)
	{
		float angleDiff = Mathf.Abs(other.m_angle - m_angle) * 0.63661975f;
		angleDiff -= Mathf.Floor(angleDiff);
		// Blocks that are not aligned with this one contribute nothing.
		if (angleDiff >= 0.01f && angleDiff <= 0.99f)
		{
			return;
		}
		int rowCount = other.RowCount;
		Vector2 otherXDir = new Vector2(Mathf.Cos(other.m_angle), Mathf.Sin(other.m_angle)) * 8f;
		Vector2 otherZDir = new Vector2(otherXDir.y, -otherXDir.x);
		// A cell is free when it is valid and not covered by any building.
		ulong free = other.m_valid & ~(other.m_occupied1 | other.m_occupied2);
		Vector2 otherCenter = VectorUtils.XZ(other.m_position);
		Quad2 otherQuad = default(Quad2);
		otherQuad.a = otherCenter - 4f * otherXDir - 4f * otherZDir;
		otherQuad.b = otherCenter - 4f * otherZDir;
		otherQuad.c = otherCenter + (rowCount - 4) * otherZDir;
		otherQuad.d = otherCenter - 4f * otherXDir + (rowCount - 4) * otherZDir;
		if (!quad.Intersect(otherQuad))
		{
			return;
		}
		for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
		{
			Vector2 rowOffset = (rowIndex - 3.5f) * otherZDir;
			for (int columnIndex = 0; columnIndex < COLUMN_COUNT; columnIndex++)
			{
				if ((free & (ulong)1 << (rowIndex << 3 | columnIndex)) == 0)
				{
					continue;
				}
				ItemClass.Zone otherZone = other.GetZone(columnIndex, rowIndex);
				if (otherZone != zone)
				{
					continue;
				}
				Vector2 columnOffset = (columnIndex - 3.5f) * otherXDir;
				Vector2 offset = otherCenter + columnOffset + rowOffset - startPos;
				// Projects onto this block's axes in cell units. xDir and zDir are 8 long, so the
				// dot product is 8 times the distance, and 0.015625 divides it by 64, giving
				// distance / 8. Example: an offset of 16 units along xDir gives xPos = 2.
				float xPos = (offset.x * xDir.x + offset.y * xDir.y) * 0.015625f;
				float zPos = (offset.x * zDir.x + offset.y * zDir.y) * 0.015625f;
				int xIndex = Mathf.RoundToInt(xPos);
				int zIndex = Mathf.RoundToInt(zPos);
				if (xIndex < 0 || xIndex > 6 || zIndex < -6 || zIndex > 6)
				{
					continue;
				}
				// Cells more than 0.0125 of a cell (0.1 units) off the grid are ignored.
				if (Mathf.Abs(xPos - xIndex) >= 0.0125f || Mathf.Abs(zPos - zIndex) >= 0.0125f)
				{
					continue;
				}
				// Only a front cell (column 0, on a road) marks depth 0, so that a lot always faces
				// a road; a deeper cell of another block lying there does not.
				if (columnIndex == 0 || xIndex != 0)
				{
					xBuffer[zIndex + 6] |= 1 << xIndex;
				}
				if (columnIndex != 0 || blockID == otherID)
				{
					continue;
				}
				// Wraps the absolute angle difference into 0..π. At π/4 or more, other's
				// road-front cell is recorded as a corner.
				float angle = Mathf.Abs(other.m_angle - m_angle) % 6.2831855f;
				if (angle > Mathf.PI)
				{
					angle = 6.2831855f - angle;
				}
				if (angle >= Mathf.PI / 4f)
				{
					// Road-front cells in the upper half of other's rows set bit xIndex * 2 + 16,
					// and the lower half sets the bit above. At depth 0 these are the 0x10000 and
					// 0x20000 flags that SimulationStep reads as left and right corners.
					if (rowIndex >= rowCount / 2)
					{
						xBuffer[zIndex + 6] |= 1 << xIndex * 2 + 16;
					}
					else
					{
						xBuffer[zIndex + 6] |= 1 << xIndex * 2 + 17;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true when a live building that serves electricity, or has an electricity grid radius
	/// over 0.1, lies within max(8, radius) + 32 units of position. Buildings are looked up in grid
	/// cells within 104 units. Example: a radius-0 electricity building counts within 40 units.
	/// </summary>
	private bool IsGoodPlace(Vector2 position)
	{
		int minGridX = Mathf.Max((int)(((position.x - 104f) / 64f) + 135f), 0);
		int minGridZ = Mathf.Max((int)(((position.y - 104f) / 64f) + 135f), 0);
		int maxGridX = Mathf.Min((int)(((position.x + 104f) / 64f) + 135f), 269);
		int maxGridZ = Mathf.Min((int)(((position.y + 104f) / 64f) + 135f), 269);
		Array16<Building> buildings = Singleton<BuildingManager>.instance.m_buildings;
		ushort[] buildingGrid = Singleton<BuildingManager>.instance.m_buildingGrid;
		for (int gridZ = minGridZ; gridZ <= maxGridZ; gridZ++)
		{
			for (int gridX = minGridX; gridX <= maxGridX; gridX++)
			{
				ushort buildingID = buildingGrid[gridZ * 270 + gridX];
				int safetyLimit = 0;
				while (buildingID != 0)
				{
					Building.Flags flags = buildings.m_buffer[buildingID].m_flags;
					if ((flags & (Building.Flags.Created | Building.Flags.Deleted)) == Building.Flags.Created)
					{
						buildings.m_buffer[buildingID].GetInfoWidthLength(out var info, out var _, out var _);
						if (info != null)
						{
							float radius = info.m_buildingAI.ElectricityGridRadius();
							if (radius > 0.1f || info.m_class.m_service == ItemClass.Service.Electricity)
							{
								Vector2 buildingPosition = VectorUtils.XZ(buildings.m_buffer[buildingID].m_position);
								radius = Mathf.Max(8f, radius) + 32f;
								if (Vector2.SqrMagnitude(position - buildingPosition) < radius * radius)
								{
									return true;
								}
							}
						}
					}
					buildingID = buildings.m_buffer[buildingID].m_nextGridBuilding;
					if (++safetyLimit >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// One growth attempt. It picks a free, zoned road-front cell, checks demand, gathers free
	/// depth around the cell from aligned blocks, and chooses a lot width and depth. It then tries
	/// building kinds, corner before straight, until a building is found and created.
	/// </summary>
	public void SimulationStep(ushort blockID)
	{
		ZoneManager zoneManager = Singleton<ZoneManager>.instance;
		int rowCount = RowCount;
		Vector2 xDir = new Vector2(Mathf.Cos(m_angle), Mathf.Sin(m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, -xDir.x);
		ulong free = m_valid & ~(m_occupied1 | m_occupied2);
		int row = 0;
		ItemClass.Zone zone = ItemClass.Zone.Unzoned;
		// Makes up to four random row draws, ending on the first free column 0 cell that has a
		// zone. If none is found, zone stays Unzoned and the switch below returns.
		for (int i = 0; i < 4 && zone == ItemClass.Zone.Unzoned; i++)
		{
			row = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)rowCount);
			if ((free & (ulong)1 << (row << 3)) != 0)
			{
				zone = GetZone(0, row);
			}
		}
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte district = districtManager.GetDistrict(m_position);
		// Demand is the city-wide value for the zone's group plus the district's offset for the
		// exact zone; any other zone ends the step.
		int demand;
		switch (zone)
		{
			case ItemClass.Zone.ResidentialLow:
				demand = zoneManager.m_actualResidentialDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateResidentialLowDemandOffset();
				break;
			case ItemClass.Zone.ResidentialHigh:
				demand = zoneManager.m_actualResidentialDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateResidentialHighDemandOffset();
				break;
			case ItemClass.Zone.CommercialLow:
				demand = zoneManager.m_actualCommercialDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateCommercialLowDemandOffset();
				break;
			case ItemClass.Zone.CommercialHigh:
				demand = zoneManager.m_actualCommercialDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateCommercialHighDemandOffset();
				break;
			case ItemClass.Zone.Industrial:
				demand = zoneManager.m_actualWorkplaceDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateIndustrialDemandOffset();
				break;
			case ItemClass.Zone.Office:
				demand = zoneManager.m_actualWorkplaceDemand;
				demand += districtManager.m_districts.m_buffer[district].CalculateOfficeDemandOffset();
				break;
			default:
				return;
		}
		// startPos is the center of column 0 in the chosen row; CheckBlock measures from this
		// point.
		Vector2 startPos = VectorUtils.XZ(m_position) - 3.5f * xDir + (row - 3.5f) * zDir;
		int[] tmpXBuffer = zoneManager.m_tmpXBuffer;
		// The shared buffer holds 13 entries, one per lateral offset from -6 to 6, and is cleared
		// before each use.
		for (int i = 0; i < 13; i++)
		{
			tmpXBuffer[i] = 0;
		}
		Quad2 quad = default(Quad2);
		// The query quad spans -4..3 cells along xDir, covering depths 0–6 from the road, and row
		// - 10..row + 2 along zDir.
		quad.a = VectorUtils.XZ(m_position) - 4f * xDir + (row - 10) * zDir;
		quad.b = VectorUtils.XZ(m_position) + 3f * xDir + (row - 10) * zDir;
		quad.c = VectorUtils.XZ(m_position) + 3f * xDir + (row + 2) * zDir;
		quad.d = VectorUtils.XZ(m_position) - 4f * xDir + (row + 2) * zDir;
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		int minGridX = Mathf.Max((int)((min.x - 46f) / 64f + 75f), 0);
		int minGridZ = Mathf.Max((int)((min.y - 46f) / 64f + 75f), 0);
		int maxGridX = Mathf.Min((int)((max.x + 46f) / 64f + 75f), 149);
		int maxGridZ = Mathf.Min((int)((max.y + 46f) / 64f + 75f), 149);
		for (int gridZ = minGridZ; gridZ <= maxGridZ; gridZ++)
		{
			for (int gridX = minGridX; gridX <= maxGridX; gridX++)
			{
				ushort otherID = zoneManager.m_zoneGrid[gridZ * 150 + gridX];
				int safetyLimit = 0;
				while (otherID != 0)
				{
					Vector3 blockPosition = zoneManager.m_blocks.m_buffer[otherID].m_position;
					float distance = Mathf.Max(Mathf.Max(min.x - 46f - blockPosition.x, min.y - 46f - blockPosition.z), Mathf.Max(blockPosition.x - max.x - 46f, blockPosition.z - max.y - 46f));
					if (distance < 0f)
					{
						CheckBlock(blockID, otherID, ref zoneManager.m_blocks.m_buffer[otherID], tmpXBuffer, zone, startPos, xDir, zDir, quad);
					}
					otherID = zoneManager.m_blocks.m_buffer[otherID].m_nextGridBlock;
					if (++safetyLimit >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// Turns each entry into a depth by counting the unbroken run of depth bits from bit 0;
		// lastCorner ends up as the original bit 16 + count - 1. A depth of 5 or 6 becomes 4, or
		// drops by 2 or 3 at random when lastCorner is set, and 7 becomes 4. All three cases get
		// the 0x40000 deep flag. Example: bits 0–5 set with bit 21 clear give 4 | 0x40000.
		for (int i = 0; i < 13; i++)
		{
			uint bits = (uint)tmpXBuffer[i];
			int count = 0;
			bool cornerLeft = (bits & 0x10000) == 65536;
			bool cornerRight = (bits & 0x20000) == 131072;
			bool lastCorner = false;
			while ((bits & 1u) != 0)
			{
				count++;
				lastCorner = (bits & 0x10000) != 0;
				bits >>= 1;
			}
			if (count == 5 || count == 6)
			{
				if (lastCorner)
				{
					count -= Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) + 2;
				}
				else
				{
					count = 4;
				}
				count |= 0x40000;
			}
			else if (count == 7)
			{
				count = 4;
				count |= 0x40000;
			}
			// The corner flags from bits 16 and 17 are kept only on a nonzero depth.
			if (count != 0)
			{
				if (cornerLeft)
				{
					count |= 0x10000;
				}
				if (cornerRight)
				{
					count |= 0x20000;
				}
			}
			tmpXBuffer[i] = count;
		}
		// targetDepth starts as the depth at the chosen row, entry 6; no depth there means no lot.
		int targetDepth = tmpXBuffer[6] & 0xFFFF;
		if (targetDepth == 0)
		{
			return;
		}
		bool goodPlace = IsGoodPlace(startPos);
		// Demand roll: a draw at or above demand fails. Example: a demand of 30 passes only on
		// draws below 30.
		if (Singleton<SimulationManager>.instance.m_randomizer.Int32(100u) >= demand)
		{
			if (goodPlace)
			{
				zoneManager.m_goodAreaFound[(int)zone] = 1024;
			}
			return;
		}
		// A place IsGoodPlace rejects is used only once m_goodAreaFound for the zone has fallen to
		// -1024 or below. This method itself only sets that value to 1024 or, from 0, to -1.
		if (!goodPlace && zoneManager.m_goodAreaFound[(int)zone] > -1024)
		{
			if (zoneManager.m_goodAreaFound[(int)zone] == 0)
			{
				zoneManager.m_goodAreaFound[(int)zone] = -1;
			}
			return;
		}
		// Widens [left, right] around entry 6 over neighbours at the target depth (first pass) or
		// at least that depth (later passes), then looks further out over entries of depth 2 or
		// more. A side is blocked when that outer run is exactly one entry long and not at the
		// buffer edge. Example: depths 3, 4, 4, 4 at entries 4–7, with 0 around them, give left 5
		// and right 7; entry 4 blocks the left side, so left becomes 6.
		int left = 6;
		int right = 6;
		bool first = true;
		while (true)
		{
			if (first)
			{
				while (left != 0 && (tmpXBuffer[left - 1] & 0xFFFF) == targetDepth)
				{
					left--;
				}
				while (right != 12 && (tmpXBuffer[right + 1] & 0xFFFF) == targetDepth)
				{
					right++;
				}
			}
			else
			{
				while (left != 0 && (tmpXBuffer[left - 1] & 0xFFFF) >= targetDepth)
				{
					left--;
				}
				while (right != 12 && (tmpXBuffer[right + 1] & 0xFFFF) >= targetDepth)
				{
					right++;
				}
			}
			int outerLeft = left;
			int outerRight = right;
			while (outerLeft != 0 && (tmpXBuffer[outerLeft - 1] & 0xFFFF) >= 2)
			{
				outerLeft--;
			}
			while (outerRight != 12 && (tmpXBuffer[outerRight + 1] & 0xFFFF) >= 2)
			{
				outerRight++;
			}
			bool leftBlocked = outerLeft != 0 && outerLeft == left - 1;
			bool rightBlocked = outerRight != 12 && outerRight == right + 1;
			// Both sides blocked: trims one entry from each end if the span is at least four wide;
			// otherwise it lowers targetDepth and retries. At depth 2 or below, only the first
			// pass gets one more try, using the wider >= comparison.
			if (leftBlocked && rightBlocked)
			{
				if (right - left > 2)
				{
					left++;
					right--;
					break;
				}
				if (targetDepth <= 2)
				{
					if (!first)
					{
						break;
					}
				}
				else
				{
					targetDepth--;
				}
			}
			else if (leftBlocked)
			{
				if (right - left > 1)
				{
					left++;
					break;
				}
				if (targetDepth <= 2)
				{
					if (!first)
					{
						break;
					}
				}
				else
				{
					targetDepth--;
				}
			}
			else if (rightBlocked)
			{
				if (right - left > 1)
				{
					right--;
					break;
				}
				if (targetDepth <= 2)
				{
					if (!first)
					{
						break;
					}
				}
				else
				{
					targetDepth--;
				}
			}
			else if (left == right)
			{
				if (targetDepth <= 2)
				{
					if (!first)
					{
						break;
					}
				}
				else
				{
					targetDepth--;
				}
			}
			else
			{
				// Otherwise the span fits as found.
				break;
			}
			first = false;
		}
		int left2;
		int right2;
		// A depth-1 strip is cut into a random two-wide lot; the alternative is one entry wide, at
		// either of its two entries.
		if (targetDepth == 1 && right - left >= 1)
		{
			left += Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)(right - left));
			right = left + 1;
			left2 = left + Singleton<SimulationManager>.instance.m_randomizer.Int32(2u);
			right2 = left2;
		}
		else
		{
			// Otherwise derives a second candidate span [left2, right2] and trims both until each
			// is at most four entries wide. Example: a span of 5 chooses a three-wide main span at
			// one end and a four-wide alternative from the same end.
			do
			{
				left2 = left;
				right2 = right;
				if (right - left == 2)
				{
					if (Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0)
					{
						right2--;
					}
					else
					{
						left2++;
					}
				}
				else if (right - left == 3)
				{
					if (Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0)
					{
						right2 -= 2;
					}
					else
					{
						left2 += 2;
					}
				}
				else if (right - left == 4)
				{
					if (Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0)
					{
						right -= 2;
						right2 -= 3;
					}
					else
					{
						left += 2;
						left2 += 3;
					}
				}
				else if (right - left == 5)
				{
					if (Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0)
					{
						right -= 3;
						right2 -= 2;
					}
					else
					{
						left += 3;
						left2 += 2;
					}
				}
				else if (right - left >= 6)
				{
					// A span touching either end of the buffer is pulled in to entry 3 or 9, with
					// the alternative one entry wider; the loop trims again if needed.
					if (left == 0 || right == 12)
					{
						if (left == 0)
						{
							left = 3;
							left2 = 2;
						}
						if (right == 12)
						{
							right = 9;
							right2 = 10;
						}
					}
					else if (Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0)
					{
						right = left + 3;
						right2 = left2 + 2;
					}
					else
					{
						left = right - 3;
						left2 = right2 - 2;
					}
				}
			}
			while (right - left > 3 || right2 - left2 > 3);
		}
		int depth1 = 4;
		int width1 = right - left + 1;
		BuildingInfo.ZoningMode zoningMode1 = BuildingInfo.ZoningMode.Straight;
		bool deep1 = true;
		for (int i = left; i <= right; i++)
		{
			// depth1 is the shallowest entry over the main span, capped at 4. deep1 holds only if
			// every entry carries 0x40000.
			depth1 = Mathf.Min(depth1, tmpXBuffer[i] & 0xFFFF);
			if ((tmpXBuffer[i] & 0x40000) == 0)
			{
				deep1 = false;
			}
		}
		// A corner flag at the span's left or right end makes the main span a corner lot. The
		// alternative span is then moved to start or end at that same entry, keeping its width.
		if (right >= left)
		{
			if ((tmpXBuffer[left] & 0x10000) != 0)
			{
				zoningMode1 = BuildingInfo.ZoningMode.CornerLeft;
				right2 = left + right2 - left2;
				left2 = left;
			}
			else if ((tmpXBuffer[right] & 0x20000) != 0)
			{
				zoningMode1 = BuildingInfo.ZoningMode.CornerRight;
				left2 = right + left2 - right2;
				right2 = right;
			}
		}
		int depth2 = 4;
		int width2 = right2 - left2 + 1;
		BuildingInfo.ZoningMode zoningMode2 = BuildingInfo.ZoningMode.Straight;
		bool deep2 = true;
		for (int i = left2; i <= right2; i++)
		{
			depth2 = Mathf.Min(depth2, tmpXBuffer[i] & 0xFFFF);
			if ((tmpXBuffer[i] & 0x40000) == 0)
			{
				deep2 = false;
			}
		}
		// Same corner test for the alternative span, without moving anything.
		if (right2 >= left2)
		{
			if ((tmpXBuffer[left2] & 0x10000) != 0)
			{
				zoningMode2 = BuildingInfo.ZoningMode.CornerLeft;
			}
			else if ((tmpXBuffer[right2] & 0x20000) != 0)
			{
				zoningMode2 = BuildingInfo.ZoningMode.CornerRight;
			}
		}
		// Industrial and office leave subService as None here; the type helpers fill it in later.
		ItemClass.Service service = ItemClass.Service.None;
		ItemClass.SubService subService = ItemClass.SubService.None;
		ItemClass.Level level = ItemClass.Level.Level1;
		switch (zone)
		{
			case ItemClass.Zone.ResidentialLow:
				service = ItemClass.Service.Residential;
				subService = ItemClass.SubService.ResidentialLow;
				break;
			case ItemClass.Zone.ResidentialHigh:
				service = ItemClass.Service.Residential;
				subService = ItemClass.SubService.ResidentialHigh;
				break;
			case ItemClass.Zone.CommercialLow:
				service = ItemClass.Service.Commercial;
				subService = ItemClass.SubService.CommercialLow;
				break;
			case ItemClass.Zone.CommercialHigh:
				service = ItemClass.Service.Commercial;
				subService = ItemClass.SubService.CommercialHigh;
				break;
			case ItemClass.Zone.Industrial:
				service = ItemClass.Service.Industrial;
				break;
			case ItemClass.Zone.Office:
				service = ItemClass.Service.Office;
				break;
			default:
				return;
		}
		BuildingInfo buildingInfo = null;
		Vector3 spawnPosition = Vector3.zero;
		int rowSum = 0;
		int depth = 0;
		int width = 0;
		BuildingInfo.ZoningMode zoningMode = BuildingInfo.ZoningMode.Straight;
		// Six attempts in order: corner main, corner alternative, then those two again with depth
		// 3 (or 2 if not all entries are deep) when their depth is the full 4, then straight main
		// and straight alternative. Corner attempts are skipped for straight spans.
		for (int attempt = 0; attempt < 6; attempt++)
		{
			switch (attempt)
			{
				case 0:
					if (zoningMode1 == BuildingInfo.ZoningMode.Straight)
					{
						continue;
					}
					rowSum = left + right + 1;
					depth = depth1;
					width = width1;
					zoningMode = zoningMode1;
					break;
				case 1:
					if (zoningMode2 == BuildingInfo.ZoningMode.Straight)
					{
						continue;
					}
					rowSum = left2 + right2 + 1;
					depth = depth2;
					width = width2;
					zoningMode = zoningMode2;
					break;
				case 2:
					if (zoningMode1 == BuildingInfo.ZoningMode.Straight)
					{
						continue;
					}
					if (depth1 < 4)
					{
						continue;
					}
					rowSum = left + right + 1;
					depth = ((!deep1) ? 2 : 3);
					width = width1;
					zoningMode = zoningMode1;
					break;
				case 3:
					if (zoningMode2 == BuildingInfo.ZoningMode.Straight)
					{
						continue;
					}
					if (depth2 < 4)
					{
						continue;
					}
					rowSum = left2 + right2 + 1;
					depth = ((!deep2) ? 2 : 3);
					width = width2;
					zoningMode = zoningMode2;
					break;
				case 4:
					rowSum = left + right + 1;
					depth = depth1;
					width = width1;
					zoningMode = BuildingInfo.ZoningMode.Straight;
					break;
				case 5:
					rowSum = left2 + right2 + 1;
					depth = depth2;
					width = width2;
					zoningMode = BuildingInfo.ZoningMode.Straight;
					break;
			}
			// The lot center sits depth / 2 cells in from the road edge at -4, and midway across
			// entries left..right, where entry i lies at row + i - 9.5 along zDir. Example: left
			// 5, right 7, row 2 and depth 4 give x -2 and z -1.5, the chosen row's center.
			spawnPosition = m_position + VectorUtils.X_Y((depth * 0.5f - 4f) * xDir + (rowSum * 0.5f + row - 10f) * zDir);
			if (zone == ItemClass.Zone.Industrial)
			{
				GetIndustryType(spawnPosition, out subService, out level);
			}
			else if (zone == ItemClass.Zone.CommercialLow || zone == ItemClass.Zone.CommercialHigh)
			{
				GetCommercialType(spawnPosition, zone, width, depth, out subService, out level);
			}
			else if (zone == ItemClass.Zone.ResidentialLow || zone == ItemClass.Zone.ResidentialHigh)
			{
				GetResidentialType(spawnPosition, zone, width, depth, out subService, out level);
			}
			else if (zone == ItemClass.Zone.Office)
			{
				GetOfficeType(spawnPosition, zone, width, depth, out subService, out level);
			}
			byte spawnDistrict = districtManager.GetDistrict(spawnPosition);
			ushort style = districtManager.m_districts.m_buffer[spawnDistrict].m_Style;
			if (Singleton<BuildingManager>.instance.m_BuildingWrapper != null)
			{
				// When a building wrapper is installed, it may change the service, sub-service,
				// level and style before the lookup.
				Singleton<BuildingManager>.instance.m_BuildingWrapper.OnCalculateSpawn(spawnPosition, ref service, ref subService, ref level, ref style);
			}
			// The first attempt that finds a matching building ends the loop.
			buildingInfo = Singleton<BuildingManager>.instance.GetRandomBuildingInfo(ref Singleton<SimulationManager>.instance.m_randomizer, service, subService, level, width, depth, zoningMode, style);
			if (buildingInfo != null)
			{
				break;
			}
		}
		if (buildingInfo == null)
		{
			return;
		}
		// spawnPosition keeps the block's y. The spot is rejected when the water level there is
		// higher, or when an evacuation is under way there.
		float waterLevel = Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(spawnPosition));
		if (waterLevel > spawnPosition.y)
		{
			return;
		}
		if (Singleton<DisasterManager>.instance.IsEvacuating(spawnPosition))
		{
			return;
		}
		// Buildings face a quarter turn from the block's angle. A corner lot given a building of
		// the opposite corner kind turns it a further quarter turn the matching way and uses the
		// width as depth.
		float angle = m_angle + Mathf.PI / 2f;
		if (zoningMode == BuildingInfo.ZoningMode.CornerLeft && buildingInfo.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
		{
			angle -= Mathf.PI / 2f;
			depth = width;
		}
		else if (zoningMode == BuildingInfo.ZoningMode.CornerRight && buildingInfo.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
		{
			angle += Mathf.PI / 2f;
			depth = width;
		}
		ushort building;
		// On success, the global build index advances and the group's demand drops by 5, not below
		// 0. High-density zones also flag the building.
		if (Singleton<BuildingManager>.instance.CreateBuilding(out building, ref Singleton<SimulationManager>.instance.m_randomizer, buildingInfo, spawnPosition, angle, depth, Singleton<SimulationManager>.instance.m_currentBuildIndex))
		{
			Singleton<SimulationManager>.instance.m_currentBuildIndex++;
			switch (service)
			{
				case ItemClass.Service.Residential:
					zoneManager.m_actualResidentialDemand = Mathf.Max(0, zoneManager.m_actualResidentialDemand - 5);
					break;
				case ItemClass.Service.Commercial:
					zoneManager.m_actualCommercialDemand = Mathf.Max(0, zoneManager.m_actualCommercialDemand - 5);
					break;
				case ItemClass.Service.Industrial:
					zoneManager.m_actualWorkplaceDemand = Mathf.Max(0, zoneManager.m_actualWorkplaceDemand - 5);
					break;
				case ItemClass.Service.Office:
					zoneManager.m_actualWorkplaceDemand = Mathf.Max(0, zoneManager.m_actualWorkplaceDemand - 5);
					break;
			}
			switch (zone)
			{
				case ItemClass.Zone.ResidentialHigh:
				case ItemClass.Zone.CommercialHigh:
					Singleton<BuildingManager>.instance.m_buildings.m_buffer[building].m_flags |= Building.Flags.HighDensity;
					break;
			}
		}
		// Reached after every spawn attempt, whether or not a building was created.
		zoneManager.m_goodAreaFound[(int)zone] = 1024;
	}

	/// <summary>
	/// Chooses the industry sub-service from the specializations at position. The park's policies
	/// count first, and the district's are added only when the park sets none of the four industry
	/// ones. Forest, Farming, Oil and Ore are checked in that order; each gives Level2 when the
	/// random draw does not exceed the local resource count. Without any of them, the result is
	/// generic Level1.
	/// </summary>
	public static void GetIndustryType(Vector3 position, out ItemClass.SubService subService, out ItemClass.Level level)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(position);
		byte park = instance.GetPark(position);
		DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
		if (park != 0)
		{
			specialization |= instance.m_parks.m_buffer[park].m_specializationPolicies;
		}
		// District 0 contributes no policies.
		if (district != 0 && (specialization & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) == 0)
		{
			specialization |= instance.m_districts.m_buffer[district].m_specializationPolicies;
		}
		if ((specialization & DistrictPolicies.Specialization.Forest) != 0)
		{
			subService = ItemClass.SubService.IndustrialForestry;
			int amount = Singleton<NaturalResourceManager>.instance.CountResource(NaturalResourceManager.Resource.Forest, position, 0f);
			if (Singleton<SimulationManager>.instance.m_randomizer.Int32(256u) <= amount)
			{
				level = ItemClass.Level.Level2;
			}
			else
			{
				level = ItemClass.Level.Level1;
			}
		}
		else if ((specialization & DistrictPolicies.Specialization.Farming) != 0)
		{
			subService = ItemClass.SubService.IndustrialFarming;
			int amount = Singleton<NaturalResourceManager>.instance.CountResource(NaturalResourceManager.Resource.Fertility, position, 0f);
			if (Singleton<SimulationManager>.instance.m_randomizer.Int32(256u) <= amount)
			{
				level = ItemClass.Level.Level2;
			}
			else
			{
				level = ItemClass.Level.Level1;
			}
		}
		else if ((specialization & DistrictPolicies.Specialization.Oil) != 0)
		{
			subService = ItemClass.SubService.IndustrialOil;
			int amount = Singleton<NaturalResourceManager>.instance.CountResource(NaturalResourceManager.Resource.Oil, position, 0f);
			if (Singleton<SimulationManager>.instance.m_randomizer.Int32(256u) <= amount)
			{
				level = ItemClass.Level.Level2;
			}
			else
			{
				level = ItemClass.Level.Level1;
			}
		}
		else if ((specialization & DistrictPolicies.Specialization.Ore) != 0)
		{
			subService = ItemClass.SubService.IndustrialOre;
			int amount = Singleton<NaturalResourceManager>.instance.CountResource(NaturalResourceManager.Resource.Ore, position, 0f);
			if (Singleton<SimulationManager>.instance.m_randomizer.Int32(256u) <= amount)
			{
				level = ItemClass.Level.Level2;
			}
			else
			{
				level = ItemClass.Level.Level1;
			}
		}
		else
		{
			subService = ItemClass.SubService.IndustrialGeneric;
			level = ItemClass.Level.Level1;
		}
	}

	/// <summary>
	/// Uses the same park-before-district merge for the commercial specializations, checked as
	/// Leisure, Tourist, Organic, then wall-to-wall; without one, the zone's density decides. Only
	/// Tourist can reach Level2, when the average water over a square of side (width + len) * 4 +
	/// 40 centered on position exceeds 0.001. Example: width 2 and len 3 give a 60-unit square.
	/// </summary>
	public static void GetCommercialType(Vector3 position, ItemClass.Zone zone, int width, int len, out ItemClass.SubService subService, out ItemClass.Level level)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(position);
		byte park = instance.GetPark(position);
		DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
		if (park != 0)
		{
			specialization |= instance.m_parks.m_buffer[park].m_specializationPolicies;
		}
		if (district != 0 && (specialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) == 0)
		{
			specialization |= instance.m_districts.m_buffer[district].m_specializationPolicies;
		}
		if ((specialization & DistrictPolicies.Specialization.Leisure) != 0)
		{
			subService = ItemClass.SubService.CommercialLeisure;
			level = ItemClass.Level.Level1;
		}
		else if ((specialization & DistrictPolicies.Specialization.Tourist) != 0)
		{
			subService = ItemClass.SubService.CommercialTourist;
			float size = (width + len) * 4f + 40f;
			Rect area = new Rect(position.x - size * 0.5f, position.z - size * 0.5f, size, size);
			float water;
			Singleton<NaturalResourceManager>.instance.AverageWater(area, out water);
			if (water > 0.001f)
			{
				level = ItemClass.Level.Level2;
			}
			else
			{
				level = ItemClass.Level.Level1;
			}
		}
		else if ((specialization & DistrictPolicies.Specialization.Organic) != 0)
		{
			subService = ItemClass.SubService.CommercialEco;
			level = ItemClass.Level.Level1;
		}
		else if ((specialization & DistrictPolicies.Specialization.CommercialWallToWall) != 0)
		{
			subService = ItemClass.SubService.CommercialWallToWall;
			level = ItemClass.Level.Level1;
		}
		else if (zone == ItemClass.Zone.CommercialHigh)
		{
			subService = ItemClass.SubService.CommercialHigh;
			level = ItemClass.Level.Level1;
		}
		else
		{
			subService = ItemClass.SubService.CommercialLow;
			level = ItemClass.Level.Level1;
		}
	}

	/// <summary>
	/// Self-sufficient gives the eco variant for the zone's density, and wall-to-wall gives its own
	/// sub-service; otherwise the density decides. Every branch gives Level1, and width and len are
	/// not read.
	/// </summary>
	public static void GetResidentialType(Vector3 position, ItemClass.Zone zone, int width, int len, out ItemClass.SubService subService, out ItemClass.Level level)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(position);
		byte park = instance.GetPark(position);
		DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
		if (park != 0)
		{
			specialization |= instance.m_parks.m_buffer[park].m_specializationPolicies;
		}
		if (district != 0 && (specialization & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) == 0)
		{
			specialization |= instance.m_districts.m_buffer[district].m_specializationPolicies;
		}
		if ((specialization & DistrictPolicies.Specialization.Selfsufficient) != 0)
		{
			if (zone == ItemClass.Zone.ResidentialHigh)
			{
				subService = ItemClass.SubService.ResidentialHighEco;
				level = ItemClass.Level.Level1;
			}
			else
			{
				subService = ItemClass.SubService.ResidentialLowEco;
				level = ItemClass.Level.Level1;
			}
		}
		else if ((specialization & DistrictPolicies.Specialization.ResidentialWallToWall) != 0)
		{
			subService = ItemClass.SubService.ResidentialWallToWall;
			level = ItemClass.Level.Level1;
		}
		else if (zone == ItemClass.Zone.ResidentialHigh)
		{
			subService = ItemClass.SubService.ResidentialHigh;
			level = ItemClass.Level.Level1;
		}
		else
		{
			subService = ItemClass.SubService.ResidentialLow;
			level = ItemClass.Level.Level1;
		}
	}

	/// <summary>
	/// Checked in the order Hightech, wall-to-wall, Financial, else generic; every branch gives
	/// Level1.
	/// </summary>
	public static void GetOfficeType(Vector3 position, ItemClass.Zone zone, int width, int len, out ItemClass.SubService subService, out ItemClass.Level level)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(position);
		byte park = instance.GetPark(position);
		DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
		if (park != 0)
		{
			specialization |= instance.m_parks.m_buffer[park].m_specializationPolicies;
		}
		if (district != 0 && (specialization & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) == 0)
		{
			specialization |= instance.m_districts.m_buffer[district].m_specializationPolicies;
		}
		if ((specialization & DistrictPolicies.Specialization.Hightech) != 0)
		{
			subService = ItemClass.SubService.OfficeHightech;
			level = ItemClass.Level.Level1;
		}
		else if ((specialization & DistrictPolicies.Specialization.OfficeWallToWall) != 0)
		{
			subService = ItemClass.SubService.OfficeWallToWall;
			level = ItemClass.Level.Level1;
		}
		else if ((specialization & DistrictPolicies.Specialization.Financial) != 0)
		{
			subService = ItemClass.SubService.OfficeFinancial;
			level = ItemClass.Level.Level1;
		}
		else
		{
			subService = ItemClass.SubService.OfficeGeneric;
			level = ItemClass.Level.Level1;
		}
	}
}
