/*
 * Tracks when a guide hint may next be shown and how often it has been shown, and saves that state
 * with the game. A subclass calls CanActivate each time its trigger condition occurs. CanActivate
 * counts the occurrence and sets an activation point in the guide's delay unit: frames, ticks or
 * occurrences. It returns true once that point is reached, the display limit allows it and the
 * guide manager agrees. The subclass then calls Activate, which schedules the repeat, clears the
 * pending point and hands an ActivationInfo to the guide manager.
 */
using UnityEngine;

using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;

using System.Collections; // Do not remove !

public class GuideTriggerBase : IDataContainer
{
    /// <summary>
    /// The earliest point, in the guide's delay unit, for the next activation; for occurrence-count
    /// guides it is a count, not a frame.
    /// </summary>
    public uint m_nextRepeat = 0;
    /// <summary>
    /// Zero means nothing is pending; the next CanActivate then sets a fresh point.
    /// </summary>
    public uint m_activationFrame = 0;
    /// <summary>
    /// Both counters stop at 255, so the bytes never wrap.
    /// </summary>
    public byte m_activationCount = 0;
    public byte m_displayCount = 0;
    public bool m_disabled = false;

    public GuideTriggerBase()
    {
    }

    protected bool CanActivate(GuideInfo guideInfo)
    {
        if (guideInfo != null)
        {
            if (!m_disabled)
            {
                // Checks

                if (!Singleton<LoadingManager>.instance.m_simulationDataLoaded)
                    return false;

                if (Singleton<SimulationManager>.instance.ForcedSimulationPaused)
                    return false;

                // Activation method

                if (m_activationCount < 255)
                    m_activationCount += 1;

                uint currentFrame;
                uint nextActivation;

                switch (guideInfo.m_delayType)
                {
                    case GuideInfo.Delay.GameWeeks:
                        currentFrame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
                        // Shifting left by 12 multiplies the delay by 4096 frames; a delay of 2
                        // sets the point 8192 frames ahead.
                        nextActivation = currentFrame + (uint)(guideInfo.m_displayDelay << 12);
                        break;

                    case GuideInfo.Delay.RealSeconds:
                        currentFrame = Singleton<SimulationManager>.instance.m_currentTickIndex;
                        nextActivation = currentFrame + (uint)(guideInfo.m_displayDelay * 60);
                        break;

                    case GuideInfo.Delay.OccurrenceCount:
                        // The occurrence count acts as the clock here. With a delay of 3, the
                        // first call sets the point to 1 + 3 = 4, and the fourth call (count 4)
                        // fires.
                        currentFrame = m_activationCount;
                        nextActivation = currentFrame + (uint)guideInfo.m_displayDelay;
                        break;

                    default:
                        // Unknown delay types never fire, because the point is at least 1 while
                        // the current value stays 0.
                        currentFrame = 0;
                        nextActivation = 1;
                        break;
                }

                // The repeat delay from the last Activate sets a floor, so a short display delay
                // cannot bring the hint back sooner.
                if (nextActivation < m_nextRepeat)
                    nextActivation = m_nextRepeat;

                // An existing point only ever moves earlier, so repeated calls do not keep pushing
                // the activation forward.
                if (m_activationFrame == 0 || nextActivation < m_activationFrame)
                    m_activationFrame = nextActivation;

                if (m_activationFrame <= currentFrame)
                {
                    // A maximum display count of 0 means there is no limit.
                    if ((guideInfo.m_maxDisplayCount == 0) || (m_displayCount < guideInfo.m_maxDisplayCount))
                    {
                        if (Singleton<GuideManager>.instance.CanActivate(guideInfo))
                            return true;
                    }
                }
            }
        }

        return false;
    }

    protected void Activate(GuideInfo guideInfo, ActivationInfo activationInfo)
    {
        if (m_displayCount < 255)
            m_displayCount += 1;

        switch (guideInfo.m_delayType)
        {
            case GuideInfo.Delay.GameWeeks:
                // The repeat is measured from the activation point, not from the current frame.
                m_nextRepeat = m_activationFrame + (uint)(guideInfo.m_repeatDelay << 12);
                break;

            case GuideInfo.Delay.RealSeconds:
                m_nextRepeat = m_activationFrame + (uint)(guideInfo.m_repeatDelay * 60);
                break;

            case GuideInfo.Delay.OccurrenceCount:
                // For occurrence counts the repeat is an absolute count; this works because the
                // count is reset to zero below.
                m_nextRepeat = (uint)guideInfo.m_repeatDelay;
                break;
        }

        m_activationFrame = 0;
        m_activationCount = 0;
        Singleton<GuideManager>.instance.Activate(this, activationInfo);
    }

    public virtual void Deactivate()
    {
        m_activationFrame = 0;
        m_activationCount = 0;
        Singleton<GuideManager>.instance.Deactivate(this);
    }

    public virtual void Disable()
    {
        if (!m_disabled)
        {
            m_disabled = true;
            Singleton<GuideManager>.instance.Deactivate(this);
        }
    }

    /// <summary>
    /// Lets Disable run as an enumerated action; the trigger is disabled on the first step.
    /// </summary>
    public IEnumerator Disable_Action()
    {
        Disable();
        yield return 0;
    }

    public virtual bool Validate()
    {
        return true;
    }

    /// <summary>
    /// Subclasses append their own fields after these, and Deserialize reads them back in the same
    /// order.
    /// </summary>
    public virtual void Serialize(DataSerializer s)
    {
        s.WriteUInt32(m_nextRepeat);
        s.WriteUInt32(m_activationFrame);
        s.WriteUInt8(m_activationCount);
        s.WriteUInt8(m_displayCount);
        s.WriteBool(m_disabled);
    }

    public virtual void Deserialize(DataSerializer s)
    {
        m_nextRepeat = s.ReadUInt32();
        m_activationFrame = s.ReadUInt32();
        m_activationCount = (byte)s.ReadUInt8();
        m_displayCount = (byte)s.ReadUInt8();
        m_disabled = s.ReadBool();
    }

    public virtual void AfterDeserialize(DataSerializer s)
    {
    }

    public class ActivationInfo
    {
        protected GuideInfo m_guideInfo;

        protected ActivationInfo(GuideInfo guideInfo)
        {
            m_guideInfo = guideInfo;
        }

        public virtual string GetName()
        {
            return m_guideInfo.m_name;
        }

        public virtual string GetIcon()
        {
            return m_guideInfo.m_icon;
        }

        public virtual string FormatText(string pattern)
        {
            return pattern;
        }

        public virtual IUITag GetTag()
        {
            return MonoTutorialTag.Find(m_guideInfo.m_tag);
        }
    }
}
