/*
 * Ties a vehicle selector to one building, chosen by setting buildingId. The current vehicle, the
 * compatible list and replacements all go through the AI of the building at that slot of
 * BuildingManager's buffer. Each returns null or does nothing when that AI is not a
 * PlayerBuildingAI.
 */
using ColossalFramework;
using System;

public class ServiceBuildingVehicleSelector : VehicleSelector
{
  private ushort m_buildingId;

  public ushort buildingId
  {
    get
    {
      return this.m_buildingId;
    }
    set
    {
      this.m_buildingId = value;
    }
  }

  protected override VehicleInfo GetVehicleInfo()
  {
    BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) this.buildingId].Info;
    if ((Object) info == (Object) null)
      return null;
    PlayerBuildingAI playerBuildingAi = info.m_buildingAI as PlayerBuildingAI;
    if ((Object) playerBuildingAi == (Object) null)
      return null;
    return playerBuildingAi.GetSelectedVehicle(this.buildingId);
  }

  protected override FastList<VehicleSelector.Item> GetCompatibleVehicles()
  {
    PlayerBuildingAI playerBuildingAi = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) this.buildingId].Info.m_buildingAI as PlayerBuildingAI;
    if ((Object) playerBuildingAi == (Object) null)
      return null;
    return playerBuildingAi.GetCompatibleVehiclesList();
  }

  protected override void ReplaceVehicles(VehicleInfo info)
  {
    PlayerBuildingAI pbi = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) this.buildingId].Info.m_buildingAI as PlayerBuildingAI;
    if (!((Object) pbi != (Object) null))
      return;
    // The replacement is queued with SimulationManager.AddAction instead of being called here, so
    // it runs when the simulation processes its action queue with the captured pbi and info.
    Singleton<SimulationManager>.instance.AddAction((Action) (() => pbi.ReplaceVehicles(this.buildingId, info)));
  }
}
