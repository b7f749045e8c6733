/*
 * Mirrors Conquest state on the HUD each frame once Init has supplied the flag list. Each flag
 * icon takes its owner's colour and a fill from the flag's capture state. The two team bars and
 * labels show remaining tickets read from UnitManager's ConquestModule. flagIcons is indexed in
 * step with flags, so it needs at least as many entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ConquestHUD : MonoBehaviour
{
    public Image[] flagIcons;

    public Color defaultIconColor;
    public Color blueIconColor;
    public Color redIconColor;

    public Image blueProgressbar;
    public Image redProgressbar;

    public Text blueText;
    public Text redText;

    private List<Flag> flags;

    private bool init;

    /// <summary>
    /// Keeps the caller's list itself, so flags added or changed there later show up here.
    /// </summary>
    public void Init(List<Flag> flags)
    {
        init = true;
        this.flags = flags;
    }

    private void Update()
    {
        if (!init)
            return;

        for (int i = 0; i < flags.Count; i++)
        {
            switch (flags[i].owner) //Icons
            {
                case Unit.UnitType.Blue:
                    flagIcons[i].color = blueIconColor;
                    break;
                case Unit.UnitType.Red:
                    flagIcons[i].color = redIconColor;
                    break;
                case Unit.UnitType.None:
                    flagIcons[i].color = defaultIconColor;
                    break;
                default:
                    print("Switch label missing!");
                    break;
            }

            flagIcons[i].fillAmount = Mathp.Abs(flags[i].captureState); //Progressbar
        }

        int blueTickets = UnitManager.Instance.ConquestModule.BlueTickets,
            redTickets = UnitManager.Instance.ConquestModule.RedTickets,
            ticketAmount = UnitManager.Instance.ConquestModule.TicketAmount;

        // Fraction of the starting ticket count, for example 150 of 300 fills half the bar. A
        // ticketAmount of 0 gives an infinite or NaN fill.
        blueProgressbar.fillAmount = (float)blueTickets / (float)ticketAmount;
        redProgressbar.fillAmount = (float)redTickets / (float)ticketAmount;

        blueText.text = blueTickets.ToString();
        redText.text = redTickets.ToString();
    }
}
