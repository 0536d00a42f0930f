/*
 * Slides an achievement popup into view, holds it, then slides it back and hides it. Awake records
 * the panel's starting y as the high point and one component height less as the low point, then
 * parks it low and hidden. The static TryShowPopup finds the shared instance by name and forwards
 * the ID. ShowPopup fills the title, description and icon, then RaisePopup animates upward. Its
 * completion uses Invoke to schedule LowerPopup after m_stayUpTime.
 */
using ColossalFramework;
using UnityEngine;
using ColossalFramework.UI;
using ColossalFramework.Globalization;

public class EpicAchievementPanel : UICustomControl
{
    UILabel m_Name;
    UITextureSprite m_Image;
    UILabel m_Description;
    
    /// <summary>
    /// This duration is used for both the rise and the fall.
    /// </summary>
    public float m_moveUpTime;
    public float m_stayUpTime;
    public EasingType m_easingType;

    float m_lowY;
    float m_highY;

    void Awake()
    {
        m_Name = Find<UILabel>("Name");
        m_Image = Find<UITextureSprite>("Image");
        m_Description = Find<UILabel>("Description");
        
        // With y 500 and height 120, the popup moves between 380 and 500.
        m_lowY = component.position.y - component.height;
        m_highY = component.position.y;
        SetYPos(m_lowY);
        
        component.Hide();
    }
    
    public static void TryShowPopup(string achievementId)
    {
        EpicAchievementPanel achievementPanel = UIView.library.Get<EpicAchievementPanel>("EpicAchievementPanel");
        if (achievementPanel != null)
            achievementPanel.ShowPopup(achievementId);
        else
            Debug.LogErrorFormat("Could not show achievement popup for {0}", achievementId);

        // The UnlockingPanel is refreshed even when the popup could not be shown.
        UnlockingPanel up = UIView.library.Get<UnlockingPanel>("UnlockingPanel");
        if (up != null)
        {
            up.RefreshAchievements();
        }
    }

    public void ShowPopup(string achievementId)
    {
        if (!string.IsNullOrEmpty(achievementId))
        {
            // This placeholder is used when the locale has no entry for the ID.
            string name = "NOT FOUND";
            string description = "NOT FOUND";
            if (Locale.Exists("ACH_TITLE", achievementId))
            {
                name = Locale.Get("ACH_TITLE", achievementId);
            }

            m_Name.text = name;

            
            if (Locale.Exists("ACH_DESC", achievementId))
            {
                description = Locale.Get("ACH_DESC", achievementId);
            }

            m_Description.text = description;

            if (EpicSDK.instance.areAchievementsAvailable)
            {
                m_Image.isVisible = true;
                m_Image.texture = EpicSDK.instance.GetAchievementIcon(achievementId);
            }
            else
            {
                // With no achievement data available, the icon is hidden rather than showing a
                // stale texture.
                m_Image.isVisible = false;
            }
            
            RaisePopup();
        }
        else
            Debug.LogError("Epic achievement ID null or empty");
    }

    void RaisePopup()
    {
        component.Show();

        // The completion snaps to m_highY to remove easing error. Invoke looks up LowerPopup by
        // its string name, so renaming that method breaks the descent.
        ValueAnimator.Animate("EpicAchievementUp", delegate(float val) { SetYPos(val); }, new AnimatedFloat(m_lowY, m_highY, m_moveUpTime, m_easingType), delegate() { SetYPos(m_highY); Invoke("LowerPopup", m_stayUpTime); });
    }
    void LowerPopup()
    {
        // Hiding at the end restores the state Awake set up, ready for the next popup.
        ValueAnimator.Animate("EpicAchievementDown", delegate(float val) { SetYPos(val); }, new AnimatedFloat(m_highY, m_lowY, m_moveUpTime, m_easingType), delegate() { SetYPos(m_lowY); component.Hide(); });
    }

    void SetYPos(float y)
    {
        component.position = new Vector3(component.position.x, y, component.position.z);
    }
}
