/*
 * Base panel for a selected building, with an editable name field, a row of problem icons and a
 * summary label. Start caches the controls, hooks renaming and builds one hidden icon per Problem1
 * entry followed by one per Problem2 entry. Icon index i therefore maps to kNotifications1[i], and
 * index kNotifications1.Length+j maps to kNotifications2[j]. OnSetTarget reloads the name and
 * resets the pulse timer. A rename is queued as a simulation action, and the field is reread once
 * that action completes. UpdateBindings walks both tables, shows or hides each icon by severity,
 * tints the container and sets the summary text.
 */
using System;
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ICities;

using System.Collections;

public abstract class BuildingWorldInfoPanel : WorldInfoPanel
{
  protected UITextField m_NameField;

  private UIPanel m_IconsContainer;

  private UILabel m_AllGood;

  /// <summary>
  /// Container tint when the building has no problems. UpdateBindings uses the three colors below
  /// for fatal, then major, then any other problem, in that order of priority.
  /// </summary>
  public Color32 m_NoProblemoColor;

  public Color32 m_ProblemoBizarroNormalColor;

  public Color32 m_ProblemoBizarroMajorColor;

  public Color32 m_ProblemoBizarroFatalColor;

  /// <summary>
  /// Seconds accumulated by UpdateBindings since the last target change. It drives the icon opacity
  /// pulse.
  /// </summary>
  private float m_Time;

  /// <summary>
  /// Width of one icon plus the container's horizontal layout padding. The summary label is shrunk
  /// by this amount for each visible icon.
  /// </summary>
  private float m_IconWidth;

  private static readonly string kProblemIconTemplate = "ProblemIconTemplate";

  /// <summary>
  /// The severity tables are indexed with the same i as kNotifications1, so they must match it in
  /// length and order for each icon to get its matching sprite.
  /// </summary>
  private static readonly PositionData<Notification.Problem1>[] kNotificationsNormal1 = Utils.GetOrderedEnumData<Notification.Problem1>("Normal");

  private static readonly PositionData<Notification.Problem1>[] kNotificationsMajor1 = Utils.GetOrderedEnumData<Notification.Problem1>("Major");

  private static readonly PositionData<Notification.Problem1>[] kNotificationsFatal1 = Utils.GetOrderedEnumData<Notification.Problem1>("Fatal");

  private static readonly PositionData<Notification.Problem1>[] kNotifications1 = Utils.GetOrderedEnumData<Notification.Problem1>("Text");

  private static readonly PositionData<Notification.Problem2>[] kNotificationsNormal2 = Utils.GetOrderedEnumData<Notification.Problem2>("Normal");

  private static readonly PositionData<Notification.Problem2>[] kNotificationsMajor2 = Utils.GetOrderedEnumData<Notification.Problem2>("Major");

  private static readonly PositionData<Notification.Problem2>[] kNotificationsFatal2 = Utils.GetOrderedEnumData<Notification.Problem2>("Fatal");

  private static readonly PositionData<Notification.Problem2>[] kNotifications2 = Utils.GetOrderedEnumData<Notification.Problem2>("Text");

  /// <summary>
  /// Subclasses can override this to instantiate their own icon template.
  /// </summary>
  protected virtual string problemIconTemplate => kProblemIconTemplate;

  public string buildingName => m_NameField.text;

  protected override void Start()
  {
    base.Start();
    m_AllGood = Find<UILabel>("AllGood");
    m_NameField = Find<UITextField>("BuildingName");
    m_NameField.eventTextSubmitted += OnRename;
    m_IconsContainer = Find<UIPanel>("ProblemsPanel");
    m_IconsContainer.color = m_NoProblemoColor;
    // This must come after m_IconsContainer is found, because the icons attach to it. Their order
    // among its components defines the indices that UpdateNotification uses.
    InitializeIcons();
  }

  private void InitializeIcons()
  {
    for (int i = 0; i < kNotifications1.Length; i++)
    {
      GameObject asGameObject = UITemplateManager.GetAsGameObject(problemIconTemplate);
      asGameObject.name = kNotifications1[i].enumName;
      UIComponent uIComponent = m_IconsContainer.AttachUIComponent(asGameObject);
      uIComponent.isVisible = false;
      // Only the first icon is measured, and the summary width calculation treats every icon as
      // this width. If kNotifications1 is empty, m_IconWidth stays 0.
      if (i == 0)
      {
        m_IconWidth = uIComponent.width + m_IconsContainer.autoLayoutPadding.horizontal;
      }
    }
    for (int j = 0; j < kNotifications2.Length; j++)
    {
      GameObject asGameObject2 = UITemplateManager.GetAsGameObject(problemIconTemplate);
      asGameObject2.name = kNotifications2[j].enumName;
      UIComponent uIComponent2 = m_IconsContainer.AttachUIComponent(asGameObject2);
      uIComponent2.isVisible = false;
    }
  }

  protected override void OnSetTarget()
  {
    m_NameField.text = GetName();
    // Resetting the timer restarts the opacity pulse for the new building.
    m_Time = 0f;
  }

  private void OnRename(UIComponent comp, string text)
  {
    // A coroutine lets the panel wait for the queued simulation task before it refreshes the
    // field.
    StartCoroutine(SetName(text));
  }

  private IEnumerator SetName(string newName)
  {
    if (SimulationManager.exists)
    {
      if (m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
      {
        // The field is refreshed only after the task completes, so it shows the stored name. If
        // the target is not a building, GetName returns an empty string and the field is cleared.
        var task = SimulationManager.instance.AddAction(BuildingManager.instance.SetBuildingName(m_InstanceID.Building, newName));
        yield return task.WaitTaskCompleted(this);
      }
      m_NameField.text = GetName();
    }
  }

  protected string GetName()
  {
    if (m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
    {
      return BuildingManager.instance.GetBuildingName(m_InstanceID.Building, InstanceID.Empty);
    }
    return string.Empty;
  }

  protected string GetInfoString(string type, int value)
  {
    // Fills the localized format for type with value. For example, a format containing {0} with
    // value 12 yields that text with 12 in place of {0}.
    return StringUtils.SafeFormat(Locale.Get(type), value);
  }

  private void UpdateNotification(int i, string spriteName, string tooltip)
  {
    UISprite uISprite = m_IconsContainer.components[i] as UISprite;
    // A null sprite name or a null tooltip hides the icon at child index i.
    if (spriteName == null || tooltip == null)
    {
      uISprite.isVisible = false;
      return;
    }
    uISprite.spriteName = spriteName;
    uISprite.tooltip = tooltip;
    uISprite.isVisible = true;
    // Opacity swings between 0.5 and 1.0 with a period of 4/3 s, from cos(1.5π·t). The per-index
    // phase offset keeps the icons from pulsing in step. At t=0 and i=0 the opacity is 1.0.
    uISprite.opacity = 0.75f + Mathf.Cos(m_Time * (float)Math.PI * 1.5f + (float)i * 123.1263f) * 0.25f;
  }

  protected override void UpdateBindings()
  {
    base.UpdateBindings();
    if (BuildingManager.exists && m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
    {
      // text keeps the enum name of the first active problem, which the summary uses when exactly
      // one icon shows. num counts the visible icons.
      string text = string.Empty;
      int num = 0;
      Building building = BuildingManager.instance.m_buildings.m_buffer[m_InstanceID.Building];
      for (int i = 0; i < kNotifications1.Length; i++)
      {
        int i2 = i;
        Notification.ProblemStruct problemStruct = (Notification.ProblemStruct)kNotifications1[i].enumValue;
        // Severity comes from the building's FatalProblem and MajorProblem bits, not from the
        // entry itself, so every active icon shares one severity tier.
        if ((building.m_problems & problemStruct).IsNotNone)
        {
          if ((building.m_problems & Notification.Problem1.FatalProblem).IsNotNone)
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications1[i].enumName;
            }
            UpdateNotification(i2, kNotificationsFatal1[i].enumName, GetNotificationLocale("NOTIFICATION_FATAL", "NOTIFICATION_FATAL_PLAYER", "NOTIFICATION_FATAL_ND", kNotifications1[i].enumName, building.Info));
            num++;
          }
          else if ((building.m_problems & Notification.Problem1.MajorProblem).IsNotNone)
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications1[i].enumName;
            }
            UpdateNotification(i2, kNotificationsMajor1[i].enumName, GetNotificationLocale("NOTIFICATION_MAJOR", "NOTIFICATION_MAJOR_PLAYER", null, kNotifications1[i].enumName, building.Info));
            num++;
          }
          else
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications1[i].enumName;
            }
            UpdateNotification(i2, kNotificationsNormal1[i].enumName, GetNotificationLocale("NOTIFICATION_NORMAL", "NOTIFICATION_NORMAL_PLAYER", null, kNotifications1[i].enumName, building.Info));
            num++;
          }
        }
        else
        {
          UpdateNotification(i2, null, null);
        }
      }
      for (int j = 0; j < kNotifications2.Length; j++)
      {
        // Problem2 icons come after all Problem1 icons in the container. For example, with 30
        // Problem1 entries, j=2 uses child 32.
        int num2 = j + kNotifications1.Length;
        Notification.ProblemStruct problemStruct = (Notification.ProblemStruct)kNotifications2[j].enumValue;
        if ((building.m_problems & problemStruct).IsNotNone)
        {
          if ((building.m_problems & Notification.Problem1.FatalProblem).IsNotNone)
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications2[j].enumName;
            }
            UpdateNotification(num2, kNotificationsFatal2[j].enumName, GetNotificationLocale("NOTIFICATION_FATAL", "NOTIFICATION_FATAL_PLAYER", "NOTIFICATION_FATAL_ND", kNotifications2[j].enumName, building.Info));
            num++;
          }
          else if ((building.m_problems & Notification.Problem1.MajorProblem).IsNotNone)
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications2[j].enumName;
            }
            UpdateNotification(num2, kNotificationsMajor2[j].enumName, GetNotificationLocale("NOTIFICATION_MAJOR", "NOTIFICATION_MAJOR_PLAYER", null, kNotifications2[j].enumName, building.Info));
            num++;
          }
          else
          {
            if (string.IsNullOrEmpty(text))
            {
              text = kNotifications2[j].enumName;
            }
            UpdateNotification(num2, kNotificationsNormal2[j].enumName, GetNotificationLocale("NOTIFICATION_NORMAL", "NOTIFICATION_NORMAL_PLAYER", null, kNotifications2[j].enumName, building.Info));
            num++;
          }
        }
        else
        {
          UpdateNotification(num2, null, null);
        }
      }
      // The tint uses the same priority as the icons: none, then fatal, then major, then normal.
      if (building.m_problems == Notification.ProblemStruct.None)
      {
        m_IconsContainer.color = m_NoProblemoColor;
      }
      else if ((building.m_problems & Notification.Problem1.FatalProblem).IsNotNone)
      {
        m_IconsContainer.color = m_ProblemoBizarroFatalColor;
      }
      else if ((building.m_problems & Notification.Problem1.MajorProblem).IsNotNone)
      {
        m_IconsContainer.color = m_ProblemoBizarroMajorColor;
      }
      else
      {
        m_IconsContainer.color = m_ProblemoBizarroNormalColor;
      }
      // The label width is the container width minus its horizontal padding and num icon widths.
      // For example, a width of 300, padding of 10 and 3 icons of 30 gives 200.
      m_AllGood.width = m_IconsContainer.width - m_IconsContainer.padding.horizontal - m_IconWidth * (float)num;
      if (building.m_problems == Notification.ProblemStruct.None)
      {
        m_AllGood.text = string.Empty;
      }
      else if (num == 1)
      {
        // A single problem on a collapsed building is described by its cause. Fire damage at 255
        // picks the burned-down text, level-up progress at 255 picks the visited text, and
        // anything else picks the collapsed text.
        if ((building.m_flags & Building.Flags.Collapsed) != 0)
        {
          if (building.GetLastFrameData().m_fireDamage == byte.MaxValue)
          {
            m_AllGood.text = Locale.Get("NOTIFICATION_BURNED_DOWN");
          }
          else if (building.m_levelUpProgress == byte.MaxValue)
          {
            m_AllGood.text = Locale.Get("NOTIFICATION_VISITED");
          }
          else
          {
            m_AllGood.text = Locale.Get("NOTIFICATION_COLLAPSED");
          }
        }
        else if ((building.m_flags & Building.Flags.Abandoned) != 0)
        {
          m_AllGood.text = Locale.Get("NOTIFICATION_ABANDONED");
        }
        else
        {
          // Any other single problem uses the title text keyed by the first active problem's enum
          // name.
          m_AllGood.text = GetNotificationLocale("NOTIFICATION_TITLE", "NOTIFICATION_TITLE_PLAYER", null, text, building.Info);
        }
      }
      else
      {
        m_AllGood.text = Locale.Get("NOTIFICATION_MULTIPLE");
      }
    }
    // The timer advances even when no building is targeted.
    m_Time += Time.deltaTime;
  }

  /// <summary>
  /// Resolves localized text for a problem key in priority order. The disaster ID is tried first,
  /// when given and when the NaturalDisasters expansion is supported. The manual ID is tried next,
  /// for manually placed buildings. The automatic ID is the fallback. A false result from
  /// GetUnchecked falls through to the next step.
  /// </summary>
  private string GetNotificationLocale(string automaticID, string manualID, string disasterID, string key, BuildingInfo info)
  {
    string unchecked2;
    if (disasterID != null && LoadingManager.instance.SupportsExpansion(Expansion.NaturalDisasters) && Locale.GetUnchecked(disasterID, key, out unchecked2))
    {
      return unchecked2;
    }
    if (info != null && info.m_placementStyle == ItemClass.Placement.Manual && Locale.GetUnchecked(manualID, key, out unchecked2))
    {
      return unchecked2;
    }
    // With the Industry DLC owned, the NoResources key becomes NoResourcesIN, but only for the
    // final automatic lookup. The earlier lookups used the original key.
    if (SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC) && key == "NoResources")
    {
      key = "NoResourcesIN";
    }
    return Locale.Get(automaticID, key);
  }
}
