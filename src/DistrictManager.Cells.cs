/*
 * Writes painted weights into single cells of the district and park grids and keeps every area's
 * m_totalAlpha in step, releasing an area whose last weight leaves. ModifyCell stores the cell
 * with its heaviest slot in slot 1, adds the new weights to the totals and then takes the old ones
 * off. ModifyParkCell works the same way for parks, but first lets each park with a main gate keep
 * a weight floor in cells near that gate. When a park cell changes owner, the objects in that cell
 * are told of the move or have their counts moved, and both parks are marked dirty. FindIndex,
 * AddAlpha and Exchange are slot helpers shared by these writers and by HandOver.
 */
using System;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using UnityEngine;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
/// <summary>
/// Each of the seven low bits of the id adjusts one value. A set bit raises that value to at least
/// alpha - 128, and a clear bit lowers it to at most 128 - alpha. Example: id 5 (binary 101) at
/// alpha 200 raises b1 and b3 to at least 72 and lowers b2 and b4 to b7 to at most -72. Below alpha
/// 128 the bounds lie on the other side of 0 and change only values beyond them.
/// </summary>
private static void SetBitAlphas(int district, int alpha, ref int b1, ref int b2, ref int b3, ref int b4, ref int b5, ref int b6, ref int b7)
{
if ((district & 1) != 0)
b1 = Mathf.Max(b1, alpha - 128);
else
b1 = Mathf.Min(b1, 128 - alpha);
if ((district & 2) != 0)
b2 = Mathf.Max(b2, alpha - 128);
else
b2 = Mathf.Min(b2, 128 - alpha);
if ((district & 4) != 0)
b3 = Mathf.Max(b3, alpha - 128);
else
b3 = Mathf.Min(b3, 128 - alpha);
if ((district & 8) != 0)
b4 = Mathf.Max(b4, alpha - 128);
else
b4 = Mathf.Min(b4, 128 - alpha);
if ((district & 16) != 0)
b5 = Mathf.Max(b5, alpha - 128);
else
b5 = Mathf.Min(b5, 128 - alpha);
if ((district & 32) != 0)
b6 = Mathf.Max(b6, alpha - 128);
else
b6 = Mathf.Min(b6, 128 - alpha);
if ((district & 64) != 0)
b7 = Mathf.Max(b7, alpha - 128);
else
b7 = Mathf.Min(b7, 128 - alpha);
}

public void ModifyCell(int x, int z, DistrictManager.Cell cell)
{
// Only the heaviest slot is sorted into slot 1, which GetDistrict reads as the owner.
if ((int) cell.m_alpha2 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha2, ref cell.m_district1, ref cell.m_district2);
if ((int) cell.m_alpha3 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha3, ref cell.m_district1, ref cell.m_district3);
if ((int) cell.m_alpha4 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha4, ref cell.m_district1, ref cell.m_district4);
int local = z * DISTRICTGRID_RESOLUTION + x;
// The old cell is kept so its weights can be taken off the totals afterwards.
DistrictManager.Cell cell1 = this.m_districtGrid[local];
this.m_districtGrid[local] = cell;
// New weights go on before old ones come off. If district A has its whole total of 100 in this
// cell and keeps it, adding first gives 200 and then 100. Erasing first would see 100 >= 100 and
// release A.
this.m_districts.m_buffer[(int) cell.m_district1].m_totalAlpha += (uint) cell.m_alpha1;
this.m_districts.m_buffer[(int) cell.m_district2].m_totalAlpha += (uint) cell.m_alpha2;
this.m_districts.m_buffer[(int) cell.m_district3].m_totalAlpha += (uint) cell.m_alpha3;
this.m_districts.m_buffer[(int) cell.m_district4].m_totalAlpha += (uint) cell.m_alpha4;
// Erasing the old weights releases any area whose total is not above the amount removed.
this.EraseDistrict(cell1.m_district1, ref this.m_districts.m_buffer[(int) cell1.m_district1], (uint) cell1.m_alpha1);
this.EraseDistrict(cell1.m_district2, ref this.m_districts.m_buffer[(int) cell1.m_district2], (uint) cell1.m_alpha2);
this.EraseDistrict(cell1.m_district3, ref this.m_districts.m_buffer[(int) cell1.m_district3], (uint) cell1.m_alpha3);
this.EraseDistrict(cell1.m_district4, ref this.m_districts.m_buffer[(int) cell1.m_district4], (uint) cell1.m_alpha4);
}

public void ModifyParkCell(int x, int z, DistrictManager.Cell cell)
{
int local1 = z * DISTRICTGRID_RESOLUTION + x;
DistrictManager.Cell cell1 = this.m_parkGrid[local1];
// World XZ of the cell centre, used for the gate distances.
Vector2 vector2 = new Vector2(((float) x - 256f + 0.5f) * DISTRICTGRID_CELL_SIZE, ((float) z - 256f + 0.5f) * DISTRICTGRID_CELL_SIZE);
ushort mainGate1 = (ushort) 0;
ushort mainGate2 = (ushort) 0;
ushort mainGate3 = (ushort) 0;
ushort mainGate4 = (ushort) 0;
int b1 = 0;
int b2 = 0;
int b3 = 0;
int b4 = 0;
// Each park of the old cell gets a floor from its main gate; parks without a gate keep a floor of
// 0.
if ((int) cell1.m_district1 != 0)
{
mainGate1 = DistrictManager.instance.m_parks.m_buffer[(int) cell1.m_district1].m_mainGate;
int b5 = 0;
if ((int) mainGate1 != 0)
{
Vector2 a = VectorUtils.XZ(Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) mainGate1].m_position);
float num = Vector2.Distance(vector2, a);
// The floor falls linearly with the distance d to the gate: 256 × (1.25 − d / 38.4), clamped to
// 0..255. At d = 0 it is 255, at 19.2 it is 192, at 38.4 it is 64, and from 48 on it is 0.
b5 = Mathf.Clamp((int) (256f * (1.25f - num / 38.4f)), 0, byte.MaxValue);
}
int b6 = b1;
int b7 = b5;
int b8 = Mathf.Max(b6, b7);
b1 = b8;
}
if ((int) cell1.m_district2 != 0)
{
mainGate2 = DistrictManager.instance.m_parks.m_buffer[(int) cell1.m_district2].m_mainGate;
int b5 = 0;
if ((int) mainGate2 != 0)
{
Vector2 a = VectorUtils.XZ(Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) mainGate2].m_position);
float num = Vector2.Distance(vector2, a);
b5 = Mathf.Clamp((int) (256f * (1.25f - num / 38.4f)), 0, byte.MaxValue);
}
int b6 = b2;
int b7 = b5;
int b8 = Mathf.Max(b6, b7);
b2 = b8;
}
if ((int) cell1.m_district3 != 0)
{
mainGate3 = DistrictManager.instance.m_parks.m_buffer[(int) cell1.m_district3].m_mainGate;
int b5 = 0;
if ((int) mainGate3 != 0)
{
Vector2 a = VectorUtils.XZ(Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) mainGate3].m_position);
float num = Vector2.Distance(vector2, a);
b5 = Mathf.Clamp((int) (256f * (1.25f - num / 38.4f)), 0, byte.MaxValue);
}
int b6 = b3;
int b7 = b5;
int b8 = Mathf.Max(b6, b7);
b3 = b8;
}
if ((int) cell1.m_district4 != 0)
{
mainGate4 = DistrictManager.instance.m_parks.m_buffer[(int) cell1.m_district4].m_mainGate;
int b5 = 0;
if ((int) mainGate4 != 0)
{
Vector2 a = VectorUtils.XZ(Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) mainGate4].m_position);
float num = Vector2.Distance(vector2, a);
b5 = Mathf.Clamp((int) (256f * (1.25f - num / 38.4f)), 0, byte.MaxValue);
}
int b6 = b4;
int b7 = b5;
int b8 = Mathf.Max(b6, b7);
b4 = b8;
}
// This is the sum of the gate floors; with none, the painted cell is used as given.
int alpha1 = b1 + b2 + b3 + b4;
if (alpha1 != 0)
{
// The floors alone fill the cell, so the old cell comes back with its weights rescaled in
// proportion to the floors. Example: floors 255 and 128 give 255 × 255 / 383 = 169 and 128 × 255 /
// 383 = 85.
if (alpha1 >= (int) byte.MaxValue)
{
cell = cell1;
cell.m_alpha1 = (byte) (b1 * (int) byte.MaxValue / alpha1);
cell.m_alpha2 = (byte) (b2 * (int) byte.MaxValue / alpha1);
cell.m_alpha3 = (byte) (b3 * (int) byte.MaxValue / alpha1);
cell.m_alpha4 = (byte) (b4 * (int) byte.MaxValue / alpha1);
}
else
{
// The extras start as the painted weights. AddAlpha turns a kept slot's extra into the painted
// weight above the floor, and a replaced slot's extra into 0.
int extra1 = (int) cell.m_alpha1;
int extra2 = (int) cell.m_alpha2;
int extra3 = (int) cell.m_alpha3;
int extra4 = (int) cell.m_alpha4;
int b5 = 0;
if (b1 != 0)
{
// The park gets its own slot or else the lightest one, and bit 1 << index marks that slot as
// holding a floor: slot 1 is bit 2 and slot 4 is bit 16.
int index = DistrictManager.FindIndex(ref cell, cell1.m_district1);
DistrictManager.AddAlpha(ref cell, index, cell1.m_district1, b1, ref extra1, ref extra2, ref extra3, ref extra4);
int b6 = b5;
int b7 = 1 << index;
int b8 = b6 | b7;
b5 = b8;
}
if (b2 != 0)
{
int index = DistrictManager.FindIndex(ref cell, cell1.m_district2);
DistrictManager.AddAlpha(ref cell, index, cell1.m_district2, b2, ref extra1, ref extra2, ref extra3, ref extra4);
int b6 = b5;
int b7 = 1 << index;
int b8 = b6 | b7;
b5 = b8;
}
if (b3 != 0)
{
int index = DistrictManager.FindIndex(ref cell, cell1.m_district3);
DistrictManager.AddAlpha(ref cell, index, cell1.m_district3, b3, ref extra1, ref extra2, ref extra3, ref extra4);
int b6 = b5;
int b7 = 1 << index;
int b8 = b6 | b7;
b5 = b8;
}
if (b4 != 0)
{
int index = DistrictManager.FindIndex(ref cell, cell1.m_district4);
DistrictManager.AddAlpha(ref cell, index, cell1.m_district4, b4, ref extra1, ref extra2, ref extra3, ref extra4);
int b6 = b5;
int b7 = 1 << index;
int b8 = b6 | b7;
b5 = b8;
}
// Slots without a floor drop their weight here; it survives only as their extra.
if ((b5 & 2) == 0)
cell.m_alpha1 = (byte) 0;
if ((b5 & 4) == 0)
cell.m_alpha2 = (byte) 0;
if ((b5 & 8) == 0)
cell.m_alpha3 = (byte) 0;
if ((b5 & 16) == 0)
cell.m_alpha4 = (byte) 0;
// The extras are rescaled to fill whatever the floors leave, unless they already sum to exactly
// that or to 0.
int b9 = (int) byte.MaxValue - alpha1;
int num1 = extra1 + extra2 + extra3 + extra4;
if (num1 != b9 && num1 != 0)
{
extra1 = extra1 * b9 / num1;
extra2 = extra2 * b9 / num1;
extra3 = extra3 * b9 / num1;
extra4 = extra4 * b9 / num1;
}
// Example: old cell (P,255) with a gate floor of 192, and a painted cell of (Q,255) plus empty
// slots. P goes into the lightest slot, slot 2, at 192 with extra 0, and slot 1 loses its weight.
// The extra of 255 is scaled to 63, giving (Q,63),(P,192), which the sort below turns into
// (P,192),(Q,63), so P keeps the cell.
cell.m_alpha1 = (byte) ((int) cell.m_alpha1 + extra1);
cell.m_alpha2 = (byte) ((int) cell.m_alpha2 + extra2);
cell.m_alpha3 = (byte) ((int) cell.m_alpha3 + extra3);
cell.m_alpha4 = (byte) ((int) cell.m_alpha4 + extra4);
}
}
if ((int) cell.m_alpha2 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha2, ref cell.m_district1, ref cell.m_district2);
if ((int) cell.m_alpha3 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha3, ref cell.m_district1, ref cell.m_district3);
if ((int) cell.m_alpha4 > (int) cell.m_alpha1)
DistrictManager.Exchange(ref cell.m_alpha1, ref cell.m_alpha4, ref cell.m_district1, ref cell.m_district4);
this.m_parkGrid[local1] = cell;
this.m_parks.m_buffer[(int) cell.m_district1].m_totalAlpha += (uint) cell.m_alpha1;
this.m_parks.m_buffer[(int) cell.m_district2].m_totalAlpha += (uint) cell.m_alpha2;
this.m_parks.m_buffer[(int) cell.m_district3].m_totalAlpha += (uint) cell.m_alpha3;
this.m_parks.m_buffer[(int) cell.m_district4].m_totalAlpha += (uint) cell.m_alpha4;
// Objects move only on an owner change. This runs before the old weights are erased, while the old
// park may still be live.
if ((int) cell.m_district1 != (int) cell1.m_district1)
{
this.MoveParkBuildings(x, z, cell1.m_district1, cell.m_district1);
this.MoveParkSegments(x, z, cell1.m_district1, cell.m_district1);
this.MoveParkNodes(x, z, cell1.m_district1, cell.m_district1);
this.MoveParkProps(x, z, cell1.m_district1, cell.m_district1);
this.MoveParkTrees(x, z, cell1.m_district1, cell.m_district1);
this.MoveParkZones(x, z, cell1.m_district1, cell.m_district1);
}
this.ErasePark(cell1.m_district1, ref this.m_parks.m_buffer[(int) cell1.m_district1], (uint) cell1.m_alpha1);
this.ErasePark(cell1.m_district2, ref this.m_parks.m_buffer[(int) cell1.m_district2], (uint) cell1.m_alpha2);
this.ErasePark(cell1.m_district3, ref this.m_parks.m_buffer[(int) cell1.m_district3], (uint) cell1.m_alpha3);
this.ErasePark(cell1.m_district4, ref this.m_parks.m_buffer[(int) cell1.m_district4], (uint) cell1.m_alpha4);
this.m_parkGateCheckNeeded = true;
}

private void MoveParkBuildings(int cellX, int cellZ, byte src, byte dest)
{
// These are the district cell's world bounds, from x − 256 to x − 255 cells, mapped with world /
// 64 + 135 and clamped to 0..269. The upper bound comes from the cell's far edge.
int num1 = Mathf.Max((int) (((float) cellX - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num2 = Mathf.Max((int) (((float) cellZ - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num3 = Mathf.Min((int) (((float) cellX - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
int num4 = Mathf.Min((int) (((float) cellZ - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
Array16<Building> buildings = Singleton<BuildingManager>.instance.m_buildings;
ushort[] buildingGrid = Singleton<BuildingManager>.instance.m_buildingGrid;
for (int index1 = num2; index1 <= num4; ++index1)
{
for (int index2 = num1; index2 <= num3; ++index2)
{
ushort num5 = buildingGrid[index1 * BuildingManager.BUILDINGGRID_RESOLUTION + index2];
int num6 = 0;
while ((int) num5 != 0)
{
Vector3 position = buildings.m_buffer[(int) num5].m_position;
// This is the same mapping as GridX, so only buildings whose position lies in this exact district
// cell are told; the scanned window can also hold neighbouring buildings.
int num7 = Mathf.Clamp((int) (position.x / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
int num8 = Mathf.Clamp((int) (position.z / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
if (num7 == cellX && num8 == cellZ)
{
BuildingInfo info = buildings.m_buffer[(int) num5].Info;
info.m_buildingAI.ParkAreaChanged(num5, ref buildings.m_buffer[(int) num5], src, dest);
}
num5 = buildings.m_buffer[(int) num5].m_nextGridBuilding;
// A chain longer than this cap is logged as invalid and the walk of that grid cell stops, so a
// looped list cannot hang the loop.
if (++num6 >= 49152)
{
CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
break;
}
}
}
}
}

private void MoveParkSegments(int cellX, int cellZ, byte src, byte dest)
{
int num1 = Mathf.Max((int) (((float) cellX - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num2 = Mathf.Max((int) (((float) cellZ - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num3 = Mathf.Min((int) (((float) cellX - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
int num4 = Mathf.Min((int) (((float) cellZ - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
Array16<NetSegment> segments = Singleton<NetManager>.instance.m_segments;
Array16<NetNode> nodes = Singleton<NetManager>.instance.m_nodes;
ushort[] segmentGrid = Singleton<NetManager>.instance.m_segmentGrid;
for (int index1 = num2; index1 <= num4; ++index1)
{
for (int index2 = num1; index2 <= num3; ++index2)
{
// The segment grid is indexed with NODEGRID_RESOLUTION, the same width as the node grid.
ushort num5 = segmentGrid[index1 * NetManager.NODEGRID_RESOLUTION + index2];
int num6 = 0;
while ((int) num5 != 0)
{
ushort startNode = segments.m_buffer[(int) num5].m_startNode;
ushort endNode = segments.m_buffer[(int) num5].m_endNode;
Vector3 position1 = nodes.m_buffer[(int) startNode].m_position;
Vector3 position2 = nodes.m_buffer[(int) endNode].m_position;
// A segment belongs to the cell holding the midpoint of its two end nodes.
Vector3 position3 = (position1 + position2) * 0.5f;
int num7 = Mathf.Clamp((int) (position3.x / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
int num8 = Mathf.Clamp((int) (position3.z / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
if (num7 == cellX && num8 == cellZ)
{
NetInfo info = segments.m_buffer[(int) num5].Info;
info.m_netAI.ParkAreaChanged(num5, ref segments.m_buffer[(int) num5], src, dest);
}
num5 = segments.m_buffer[(int) num5].m_nextGridSegment;
if (++num6 >= 36864)
{
CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
break;
}
}
}
}
}

private void MoveParkNodes(int cellX, int cellZ, byte src, byte dest)
{
int num1 = Mathf.Max((int) (((float) cellX - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num2 = Mathf.Max((int) (((float) cellZ - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num3 = Mathf.Min((int) (((float) cellX - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
int num4 = Mathf.Min((int) (((float) cellZ - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
Array16<NetNode> nodes = Singleton<NetManager>.instance.m_nodes;
ushort[] nodeGrid = Singleton<NetManager>.instance.m_nodeGrid;
for (int index1 = num2; index1 <= num4; ++index1)
{
for (int index2 = num1; index2 <= num3; ++index2)
{
ushort num5 = nodeGrid[index1 * NetManager.NODEGRID_RESOLUTION + index2];
int num6 = 0;
while ((int) num5 != 0)
{
Vector3 position = nodes.m_buffer[(int) num5].m_position;
int num7 = Mathf.Clamp((int) (position.x / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
int num8 = Mathf.Clamp((int) (position.z / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
if (num7 == cellX && num8 == cellZ)
{
NetInfo info = nodes.m_buffer[(int) num5].Info;
info.m_netAI.ParkAreaChanged(num5, ref nodes.m_buffer[(int) num5], src, dest);
}
num5 = nodes.m_buffer[(int) num5].m_nextGridNode;
if (++num6 >= 36864)
{
CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
break;
}
}
}
}
}

private void MoveParkProps(int cellX, int cellZ, byte src, byte dest)
{
int num1 = Mathf.Max((int) (((float) cellX - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num2 = Mathf.Max((int) (((float) cellZ - 256f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 0);
int num3 = Mathf.Min((int) (((float) cellX - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
int num4 = Mathf.Min((int) (((float) cellZ - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 64f + 135f), 269);
Array16<PropInstance> props = Singleton<PropManager>.instance.m_props;
ushort[] propGrid = Singleton<PropManager>.instance.m_propGrid;
for (int index1 = num2; index1 <= num4; ++index1)
{
for (int index2 = num1; index2 <= num3; ++index2)
{
ushort num5 = propGrid[index1 * 270 + index2];
int num6 = 0;
while ((int) num5 != 0)
{
// Blocked props are skipped and keep their place in the counts.
if (!props.m_buffer[(int) num5].Blocked)
{
Vector3 position = props.m_buffer[(int) num5].Position;
int num7 = Mathf.Clamp((int) (position.x / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
int num8 = Mathf.Clamp((int) (position.z / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
if (num7 == cellX && num8 == cellZ)
{
// Props and trees are only counted, so their counts move from src to dest; either one may be 0.
--this.m_parks.m_buffer[(int) src].m_propCount;
++this.m_parks.m_buffer[(int) dest].m_propCount;
}
}
num5 = props.m_buffer[(int) num5].m_nextGridProp;
if (++num6 >= 65536)
{
CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
break;
}
}
}
}
}

private void MoveParkTrees(int cellX, int cellZ, byte src, byte dest)
{
// Trees use a finer grid: world / 32 + 270, clamped to 0..539.
int num1 = Mathf.Max((int) (((float) cellX - 256f) * DISTRICTGRID_CELL_SIZE / 32f + 270f), 0);
int num2 = Mathf.Max((int) (((float) cellZ - 256f) * DISTRICTGRID_CELL_SIZE / 32f + 270f), 0);
int num3 = Mathf.Min((int) (((float) cellX - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 32f + 270f), 539);
int num4 = Mathf.Min((int) (((float) cellZ - 256f + 1f) * DISTRICTGRID_CELL_SIZE / 32f + 270f), 539);
Array32<TreeInstance> trees = Singleton<TreeManager>.instance.m_trees;
uint[] treeGrid = Singleton<TreeManager>.instance.m_treeGrid;
for (int index1 = num2; index1 <= num4; ++index1)
{
for (int index2 = num1; index2 <= num3; ++index2)
{
uint num5 = treeGrid[index1 * TreeManager.TREEGRID_RESOLUTION + index2];
int num6 = 0;
while (num5 != 0U)
{
// Trees with GrowState 0 are not counted.
if ((int) trees.m_buffer[num5].GrowState != 0)
{
Vector3 position = trees.m_buffer[num5].Position;
int num7 = Mathf.Clamp((int) (position.x / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
int num8 = Mathf.Clamp((int) (position.z / DISTRICTGRID_CELL_SIZE + 256f), 0, 511);
if (num7 == cellX && num8 == cellZ)
{
--this.m_parks.m_buffer[(int) src].m_treeCount;
++this.m_parks.m_buffer[(int) dest].m_treeCount;
}
}
num5 = trees.m_buffer[num5].m_nextGridTree;
if (++num6 >= 262144)
{
CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
break;
}
}
}
}
}

private void MoveParkZones(int cellX, int cellZ, byte src, byte dest)
{
// Zones are not scanned per cell; both parks are only marked dirty.
this.m_parks.m_buffer[(int) src].SetDirty();
this.m_parks.m_buffer[(int) dest].SetDirty();
}

public void ZonesUpdated(ref ZoneBlock zoneBlock)
{
// Uses the owner slot at the block position; only parks that are pedestrian zones react.
byte park = this.GetPark(zoneBlock.m_position);
if ((int) park == 0 || !this.m_parks.m_buffer[(int) park].IsPedestrianZone)
return;
this.m_parks.m_buffer[(int) park].SetPedestrianZoneDirty();
}

/// <summary>
/// Returns the slot that already holds district, or else the lightest slot to overwrite, the first
/// one on a tie. Weights are at most 255 and the search starts at 256, so the result is always 1 to
/// 4.
/// </summary>
private static int FindIndex(ref DistrictManager.Cell cell, byte district)
{
if ((int) cell.m_district1 == (int) district)
return 1;
if ((int) cell.m_district2 == (int) district)
return 2;
if ((int) cell.m_district3 == (int) district)
return 3;
if ((int) cell.m_district4 == (int) district)
return 4;
int num1 = 256;
int num2 = 0;
if ((int) cell.m_alpha1 < num1)
{
num1 = (int) cell.m_alpha1;
num2 = 1;
}
if ((int) cell.m_alpha2 < num1)
{
num1 = (int) cell.m_alpha2;
num2 = 2;
}
if ((int) cell.m_alpha3 < num1)
{
num1 = (int) cell.m_alpha3;
num2 = 3;
}
if ((int) cell.m_alpha4 < num1)
{
num1 = (int) cell.m_alpha4;
num2 = 4;
}
return num2;
}

private static void AddAlpha(
ref DistrictManager.Cell cell,
int index,
byte district,
int alpha,
ref int extra1,
ref int extra2,
ref int extra3,
ref int extra4)
{
// An index outside 1 to 4 changes nothing.
switch (index)
{
case 1:
DistrictManager.AddAlpha(ref cell.m_district1, ref cell.m_alpha1, district, alpha, ref extra1);
break;
case 2:
DistrictManager.AddAlpha(ref cell.m_district2, ref cell.m_alpha2, district, alpha, ref extra2);
break;
case 3:
DistrictManager.AddAlpha(ref cell.m_district3, ref cell.m_alpha3, district, alpha, ref extra3);
break;
case 4:
DistrictManager.AddAlpha(ref cell.m_district4, ref cell.m_alpha4, district, alpha, ref extra4);
break;
}
}

private static void AddAlpha(
ref byte cellDistrict,
ref byte cellAlpha,
byte district,
int alpha,
ref int extra)
{
// With the same id, the painted weight above the new alpha is kept as extra, so 230 with alpha 192
// gives 38. With another id, the slot is taken over and its old weight is dropped.
if ((int) cellDistrict == (int) district)
{
extra = Mathf.Max(0, (int) cellAlpha - alpha);
}
else
{
cellDistrict = district;
extra = 0;
}
cellAlpha = (byte) alpha;
}

private static void Exchange(
ref byte alpha1,
ref byte alpha2,
ref byte district1,
ref byte district2)
{
// Alpha and id move together so each weight stays with its area.
byte num1 = alpha2;
byte num2 = district2;
alpha2 = alpha1;
district2 = district1;
alpha1 = num1;
district1 = num2;
}

private void EraseDistrict(byte district, ref District data, uint amount)
{
// Entry 0 is never released, only reset to 0. Any other area whose total is not above the amount
// is released, even for an amount of 0 when its total is already 0. Example: a total of 300 and an
// amount of 120 leave 180.
if (amount >= data.m_totalAlpha)
{
if ((int) district == 0)
data.m_totalAlpha = (uint) 0;
else
this.ReleaseDistrictImplementation(district, ref this.m_districts.m_buffer[(int) district]);
}
else
data.m_totalAlpha -= amount;
}

/// <summary>
/// Follows the same rules as EraseDistrict, for parks.
/// </summary>
private void ErasePark(byte park, ref DistrictPark data, uint amount)
{
if (amount >= data.m_totalAlpha)
{
if ((int) park == 0)
data.m_totalAlpha = (uint) 0;
else
this.ReleaseParkImplementation(park, ref this.m_parks.m_buffer[(int) park]);
}
else
data.m_totalAlpha -= amount;
}

private void ReleaseDistrictImplementation(byte district, ref District data)
{
// A free slot returns at once, so a second release does nothing.
if ((int) data.m_flags == 0)
return;
// Hands the id to InstanceManager.ReleaseInstance, then clears the slot and recounts without entry
// 0.
InstanceID id = new InstanceID();
id.District = district;
Singleton<InstanceManager>.instance.ReleaseInstance(id);
data.m_flags = District.Flags.None;
data.m_totalAlpha = 0U;
this.m_districts.ReleaseItem(district);
this.m_districtCount = (int) this.m_districts.ItemCount() - 1;
}

private void ReleaseParkImplementation(byte park, ref DistrictPark data)
{
if ((int) data.m_flags == 0)
return;
// Type and level are cleared while the flags are still set.
this.SetParkTypeLevel(park, DistrictPark.ParkType.None, DistrictPark.ParkLevel.None);
InstanceID id = new InstanceID();
id.Park = park;
Singleton<InstanceManager>.instance.ReleaseInstance(id);
data.m_flags = DistrictPark.Flags.None;
data.m_totalAlpha = 0U;
this.m_parks.ReleaseItem(park);
this.m_parkCount = (int) this.m_parks.ItemCount() - 1;
}
}
