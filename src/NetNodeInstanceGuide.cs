/*
 * Ties a guide trigger to one network node and a set of notification problems on it. Activate
 * first drops a recorded node that is gone, rebuilt or missing one of the recorded problems. It
 * then records the node, its build index and the problems, and shows the hint only when the base
 * timing check passes and the node lies within the simulation view. The problem mask, build index
 * and node are saved after the base fields. The nested activation info names the hint, icon and
 * text after the node's network prefab and tags it with the node.
 */
using UnityEngine;

using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;

public class NetNodeInstanceGuide : GuideTriggerBase
{
    public Notification.Problem1 m_problems = (Notification.Problem1)Notification.ProblemStruct.None;
    public uint m_buildIndex = 0;
    public ushort m_nodeID = 0;

    public NetNodeInstanceGuide()
    {
    }

    public void Activate(GuideInfo guideInfo, ushort nodeID, Notification.Problem1 problems, bool ignoreID)
    {
        // A stale recorded node is cleared first, so a new node can take its place.
        if ((m_nodeID != 0) && !Validate())
            Deactivate();

        // Once a valid node is recorded, other nodes are ignored unless ignoreID is set.
        if ((m_nodeID == 0) || (m_nodeID == nodeID) || ignoreID)
        {
            NetManager netManager = Singleton<NetManager>.instance;

            m_nodeID = nodeID;
            // Validate later fails if the node's build index no longer matches the value stored
            // here.
            m_buildIndex = netManager.m_nodes.m_buffer[m_nodeID].m_buildIndex;
            m_problems = problems;

            if (CanActivate(guideInfo))
            {
                Vector3 nodePosition = netManager.m_nodes.m_buffer[m_nodeID].m_position;
                if (Singleton<SimulationManager>.instance.m_simulationView.Intersect(nodePosition, -10f))
                {
                    ActivationInfo activationInfo = new NetNodeInstanceActivationInfo(guideInfo, nodeID);
                    Activate(guideInfo, activationInfo);
                }
            }
        }
    }

    public override void Deactivate()
    {
        m_nodeID = 0;
        m_buildIndex = 0;
        m_problems = (Notification.Problem1)Notification.ProblemStruct.None;
        base.Deactivate();
    }

    public override void Disable()
    {
        m_nodeID = 0;
        m_buildIndex = 0;
        m_problems = (Notification.Problem1)Notification.ProblemStruct.None;
        base.Disable();
    }

    public override bool Validate()
    {
        if (m_nodeID == 0)
            return false;

        NetManager netManager = Singleton<NetManager>.instance;

        if (netManager.m_nodes.m_buffer[m_nodeID].m_flags == NetNode.Flags.None)
            return false;

        if (netManager.m_nodes.m_buffer[m_nodeID].m_buildIndex != m_buildIndex)
            return false;

        // Every recorded problem bit must still be set on the node; extra bits on the node do not
        // matter.
        if ((netManager.m_nodes.m_buffer[m_nodeID].m_problems & m_problems) != (Notification.ProblemStruct)m_problems)
            return false;

        return base.Validate();
    }

    public override void Serialize(DataSerializer s)
    {
        base.Serialize(s);
        s.WriteULong64((ulong)m_problems);
        s.WriteUInt32(m_buildIndex);
        s.WriteUInt16(m_nodeID);
    }

    public override void Deserialize(DataSerializer s)
    {
        base.Deserialize(s);

        // Older saves store the problem mask in 32 bits, so it is widened here.
        if ((s.version < 221) || (Singleton<SimulationManager>.instance.m_metaData.m_saveAppVersion < BuildConfig.MakeVersionNumber(1, 3, 0, BuildConfig.ReleaseType.Prototype, 1, BuildConfig.BuildType.Unknown)))
        {
            ulong problems32 = s.ReadUInt32();
            // The top two bits move to the top of the 64-bit mask, and the lower 30 bits stay in
            // place; for example, 0x80000001 becomes 0x8000000000000001.
            ulong problems64 = (problems32 & 0xC0000000uL) << 32 | (problems32 & 0x3FFFFFFFuL);
            m_problems = (Notification.Problem1)problems64;
        }
        else
        {
            m_problems = (Notification.Problem1)s.ReadULong64();
        }

        m_buildIndex = s.ReadUInt32();
        m_nodeID = (ushort)s.ReadUInt16();
    }

    public override void AfterDeserialize(DataSerializer s)
    {
        base.AfterDeserialize(s);
    }

    public class NetNodeInstanceActivationInfo : ActivationInfo
    {
        protected ushort m_nodeID;

        public NetNodeInstanceActivationInfo(GuideInfo guideInfo, ushort nodeID) : base(guideInfo)
        {
            m_nodeID = nodeID;
        }

        public override string GetName()
        {
            NetInfo info = Singleton<NetManager>.instance.m_nodes.m_buffer[m_nodeID].Info;
            return StringUtils.SafeFormat(m_guideInfo.m_name, PrefabCollection<NetInfo>.PrefabName((uint)info.m_prefabDataIndex));
        }

        public override string GetIcon()
        {
            NetInfo info = Singleton<NetManager>.instance.m_nodes.m_buffer[m_nodeID].Info;
            return StringUtils.SafeFormat(m_guideInfo.m_icon, info.m_Thumbnail);
        }

        public override string FormatText(string pattern)
        {
            NetInfo info = Singleton<NetManager>.instance.m_nodes.m_buffer[m_nodeID].Info;
            string prefabName = PrefabCollection<NetInfo>.PrefabName((uint)info.m_prefabDataIndex);

            string label = Locale.GetUnchecked("NET_TITLE", prefabName);
            return StringUtils.SafeFormat(pattern, label);
        }

        public override IUITag GetTag()
        {
            return new NetNodeTutorialTag(m_nodeID);
        }
    }

}
