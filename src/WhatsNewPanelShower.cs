/*
 * Chains the startup dialogs: the legal disclaimer, then the what's new panel, then the mod
 * warning. Each one is opened from the previous one's close callback, so only one is on screen at
 * a time.
 */
using ColossalFramework.UI;
using UnityEngine;

public class WhatsNewPanelShower : MonoBehaviour
{
	private void Start()
    {
		ShowLegalDisclaimerPanel();
    }

	private static void ShowLegalDisclaimerPanel()
	{
		if(LegalDisclaimerPanel.ShouldShow())
		{
			UIView.library.ShowModal<LegalDisclaimerPanel>("LegalDisclaimerPanel", (comp, result)=>{
				ShowWhatsNewPanel();
			});
		}
		else
		{
			// Telemetry starts here only when no disclaimer is shown.
			ColossalFramework.Singleton<PopsManager>.instance.BeginTelemetry();

			ShowWhatsNewPanel();
		}
	}

	private static void ShowWhatsNewPanel()
	{
		var whatsNewPanel = UIView.library.Get<WhatsNewPanelPanel>("WhatsNewPanelPanel");
		if(whatsNewPanel.ShouldShow())
		{
			whatsNewPanel.Show((c, r) =>
			{
                ShowModWarningPanel();
			});
		}
		else
		{
			ShowModWarningPanel();
		}
	}

	private static void ShowModWarningPanel()
	{
		if (ModWarningPanel.ShouldShow())
			ModWarningPanel.ShowModal();
	}

}
