/*
 * Ties a guide trigger to one network segment, following the same record, validate and activate
 * flow as the node guide but without a problem mask. Activate drops a recorded segment that has
 * been removed or rebuilt. It records the new segment unless another valid one is already held. It
 * shows the hint only when the base timing check passes and the segment's midpoint lies within the
 * simulation view. The segment ID and build index are saved after the base fields.
 */
using UnityEngine;

using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;

public class NetSegmentInstanceGuide : GuideTriggerBase
{
    public uint m_buildIndex = 0;
    public ushort m_segmentID = 0;

    public NetSegmentInstanceGuide()
    {
    }

    public void Activate(GuideInfo guideInfo, ushort segmentID, bool ignoreID)
    {
        // Validate fails for a segment whose flags are None or whose build index has changed,
        // which frees the trigger for another segment.
        if ((m_segmentID != 0) && !Validate())
            Deactivate();

        if ((m_segmentID == 0) || (m_segmentID == segmentID) || ignoreID)
        {
            NetManager netManager = Singleton<NetManager>.instance;

            m_segmentID = segmentID;
            // Validate compares the segment against this stored build index later.
            m_buildIndex = netManager.m_segments.m_buffer[m_segmentID].m_buildIndex;

            if (CanActivate(guideInfo))
            {
                ushort startNodeID = netManager.m_segments.m_buffer[m_segmentID].m_startNode;
                ushort endNodeID = netManager.m_segments.m_buffer[m_segmentID].m_endNode;
                Vector3 startNodePos = netManager.m_nodes.m_buffer[startNodeID].m_position;
                Vector3 endNodePos = netManager.m_nodes.m_buffer[endNodeID].m_position;
                // The midpoint of the two end nodes is used as the segment's position; ends at x 0
                // and x 100 give x 50.
                Vector3 segmentPos = (startNodePos + endNodePos) * 0.5f;

                if (Singleton<SimulationManager>.instance.m_simulationView.Intersect(segmentPos, -10f))
                {
                    ActivationInfo activationInfo = new NetSegmentInstanceActivationInfo(guideInfo, segmentID);
                    Activate(guideInfo, activationInfo);
                }
            }
        }
    }

    public override void Deactivate()
    {
        // Clearing the ID before base.Deactivate lets the next Activate accept any segment.
        m_segmentID = 0;
        m_buildIndex = 0;
        base.Deactivate();
    }

    public override void Disable()
    {
        m_segmentID = 0;
        m_buildIndex = 0;
        base.Disable();
    }

    public override bool Validate()
    {
        if (m_segmentID == 0)
            return false;

        NetManager netManager = Singleton<NetManager>.instance;

        if (netManager.m_segments.m_buffer[m_segmentID].m_flags == NetSegment.Flags.None)
            return false;

        if (netManager.m_segments.m_buffer[m_segmentID].m_buildIndex != m_buildIndex)
            return false;

        return base.Validate();
    }

    public override void Serialize(DataSerializer s)
    {
        base.Serialize(s);
        // Deserialize must read these back in this same order, after the base fields.
        s.WriteUInt32(m_buildIndex);
        s.WriteUInt16(m_segmentID);
    }

    public override void Deserialize(DataSerializer s)
    {
        base.Deserialize(s);
        m_buildIndex = s.ReadUInt32();
        m_segmentID = (ushort)s.ReadUInt16();
    }

    public override void AfterDeserialize(DataSerializer s)
    {
        base.AfterDeserialize(s);
    }

    public class NetSegmentInstanceActivationInfo : ActivationInfo
    {
        protected ushort m_segmentID;

        public NetSegmentInstanceActivationInfo(GuideInfo guideInfo, ushort segmentID) : base(guideInfo)
        {
            m_segmentID = segmentID;
        }

        public override string GetName()
        {
            // The segment's network prefab name fills the guide's name pattern.
            NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[m_segmentID].Info;
            return StringUtils.SafeFormat(m_guideInfo.m_name, PrefabCollection<NetInfo>.PrefabName((uint)info.m_prefabDataIndex));
        }

        public override string GetIcon()
        {
            NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[m_segmentID].Info;
            return StringUtils.SafeFormat(m_guideInfo.m_icon, info.m_Thumbnail);
        }

        public override string FormatText(string pattern)
        {
            NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[m_segmentID].Info;
            string prefabName = PrefabCollection<NetInfo>.PrefabName((uint)info.m_prefabDataIndex);

            string label = Locale.Get("NET_TITLE", prefabName);
            return StringUtils.SafeFormat(pattern, label);
        }

        public override IUITag GetTag()
        {
            return new NetSegmentTutorialTag(m_segmentID);
        }
    }
}
