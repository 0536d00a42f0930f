/*
 * Shows the default name and AI status of the selected citizen instance, and picks the panel icon
 * from that instance's prefab name. Start caches the two labels and the sprite. OnSetTarget sets
 * the icon once per new target, and UpdateBindings rewrites the type and status text each time
 * bindings refresh, after the base class has run.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public sealed class AnimalWorldInfoPanel : LivingCreatureWorldInfoPanel
{
    private UILabel m_Type;
    private UILabel m_Status;
    private UISprite m_Sprite;

    protected override void Start()
    {
        base.Start();

        // These three fields are assigned only here, so Start has to run before OnSetTarget or
        // UpdateBindings reads them.
        this.m_Type = base.Find<UILabel>("Type");
        this.m_Status = base.Find<UILabel>("Status");
        this.m_Sprite = base.Find<UISprite>("Icon");
    }

    protected override void UpdateBindings()
    {
        base.UpdateBindings();
        // Only a non-zero citizen instance id is used to index the instance buffer. Any other
        // target leaves the labels showing their previous text.
        if (CitizenManager.exists && m_InstanceID.Type == InstanceType.CitizenInstance && m_InstanceID.CitizenInstance != 0)
        {
            var instance = CitizenManager.instance;
            var instanceInstance = instance.m_instances.m_buffer[m_InstanceID.CitizenInstance];

            m_Type.text = instance.GetDefaultInstanceName(m_InstanceID.CitizenInstance);
            InstanceID empty;
            // The InstanceID that the status call returns through the out parameter is discarded
            // here.
            m_Status.text = instanceInstance.Info.m_citizenAI.GetLocalizedStatus(m_InstanceID.CitizenInstance, ref instance.m_instances.m_buffer[m_InstanceID.CitizenInstance], out empty);
            
        }
    }

    protected override void OnSetTarget()
    {
        base.OnSetTarget();

        if (CitizenManager.exists && m_InstanceID.Type == InstanceType.CitizenInstance && m_InstanceID.CitizenInstance != 0)
        {
            var instance = CitizenManager.instance;
            var instanceInstance = instance.m_instances.m_buffer[m_InstanceID.CitizenInstance];
            
            m_Sprite.spriteName = IsAnimal(instanceInstance.Info.name) ? "IconAnimal" : "InfoIconPopulation";
        }
    }

    /// <summary>
    /// Returns false only when the name contains "Worker" or "Farmer", with case-sensitive
    /// matching. For example, "Farmer02" gives false and "Cow" gives true. An empty name counts as
    /// an animal, and a null name throws.
    /// </summary>
    public static bool IsAnimal(string prefabName)
    {
        if (prefabName.Contains("Worker") || prefabName.Contains("Farmer"))
        {
            return false;
        }

        return true;
    }
}
