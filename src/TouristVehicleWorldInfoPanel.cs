/*
 * Shows a tourist's vehicle, whether moving or parked. OnSetTarget finds the owner and points an
 * embedded TouristWorldInfoPanel at it, and UpdateBindings picks the vehicle-type icon on each
 * refresh. Any icon change resizes the sprite to its atlas pixel size.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System;
using UnityEngine;

public sealed class TouristVehicleWorldInfoPanel : VehicleWorldInfoPanel
{
    private TouristWorldInfoPanel m_TouristOwner;
    private UISprite m_VehicleType;

    protected override void Start()
    {
        base.Start();

        // The tourist panel is taken from this panel's children; OnSetTarget retargets it.
        m_TouristOwner = base.GetComponentInChildren<TouristWorldInfoPanel>();
        m_VehicleType = base.Find<UISprite>("VehicleType");

        m_VehicleType.eventSpriteNameChanged += IconChanged;
    }
    /// <summary>
    /// Resizes the icon whenever its sprite name changes. A name missing from the atlas leaves the
    /// size unchanged.
    /// </summary>
    private void IconChanged(UIComponent comp, string text)
    {
        UITextureAtlas.SpriteInfo spriteInfo = m_VehicleType.atlas[text];
        if (spriteInfo != null)
        {
            m_VehicleType.size = spriteInfo.pixelSize;
        }
    }

    /// <summary>
    /// Car and Bicycle get tourist icons; every other vehicle type falls back to the citizen
    /// vehicle icon.
    /// </summary>
    private static string GetVehicleTypeIcon(VehicleInfo.VehicleType type)
    {
        switch (type)
        {
            case VehicleInfo.VehicleType.Car:
                return "IconTouristVehicle";
            case VehicleInfo.VehicleType.Bicycle:
                return "IconTouristBicycleVehicle";
        }
        return "IconCitizenVehicle";
    }

    /// <summary>
    /// A moving vehicle is resolved to the first vehicle of its chain, whose AI supplies the owner;
    /// if the chain lookup returns 0, the owner panel is left unchanged. A parked vehicle has no AI
    /// call; its owner citizen is copied into a new InstanceID.
    /// </summary>
    protected override void OnSetTarget()
    {
        base.OnSetTarget();

        if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
        {
            ushort vehicle = m_InstanceID.Vehicle;
            ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
            if (firstVehicle != 0)
            {
                VehicleInfo info = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].Info;
                InstanceID ownerID = info.m_vehicleAI.GetOwnerID(firstVehicle, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle]);
                m_TouristOwner.SetTarget(ownerID);
            }
        }
        else if (m_InstanceID.Type == InstanceType.ParkedVehicle && m_InstanceID.ParkedVehicle != 0)
        {
            VehicleParked vehicleParked = Singleton<VehicleManager>.instance.m_parkedVehicles.m_buffer[m_InstanceID.ParkedVehicle];
            InstanceID ownerID;
            ownerID = new InstanceID();
            ownerID.Citizen = vehicleParked.m_ownerCitizen;
            m_TouristOwner.SetTarget(ownerID);
        }
    }

    /// <summary>
    /// The icon comes from the first vehicle of the chain, or from the parked record's info, so
    /// both kinds of target show a type icon.
    /// </summary>
    protected override void UpdateBindings()
    {
        base.UpdateBindings();

        if (m_InstanceID.Type == InstanceType.Vehicle && m_InstanceID.Vehicle != 0)
        {
            InstanceID instanceID = m_InstanceID;
            ushort vehicle = m_InstanceID.Vehicle;
            ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicle].GetFirstVehicle(vehicle);
            if (firstVehicle != 0)
            {
                instanceID.Vehicle = firstVehicle;
                VehicleInfo info = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[firstVehicle].Info;
                m_VehicleType.spriteName = GetVehicleTypeIcon(info.m_vehicleType);
            }
        }
        else if (m_InstanceID.Type == InstanceType.ParkedVehicle && m_InstanceID.ParkedVehicle != 0)
        {
            VehicleParked vehicleParked = Singleton<VehicleManager>.instance.m_parkedVehicles.m_buffer[m_InstanceID.ParkedVehicle];
            m_VehicleType.spriteName = GetVehicleTypeIcon(vehicleParked.Info.m_vehicleType);
        }
    }
}
