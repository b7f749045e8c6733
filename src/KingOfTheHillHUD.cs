/*
 * Shows each team's remaining hold time as a fill bar and as rounded seconds, read from the game
 * mode every frame; e.g. 90 of 180 seconds left gives fill 0.5 and "90s".
 */
using UnityEngine;
using UnityEngine.UI;

public class KingOfTHeHillHUD : MonoBehaviour
{
    public Image blueProgress;
    public Image redProgress;

    public Text blueText;
    public Text redText;

    void Update()
    {
        float timePerTeam = UnitManager.Instance.KingOfTheHillModule.TimePerTeam;
        float blueTimeLeft = UnitManager.Instance.KingOfTheHillModule.BlueTimeLeft;
        float redTimeLeft = UnitManager.Instance.KingOfTheHillModule.RedTimeLeft;

        blueProgress.fillAmount = blueTimeLeft / timePerTeam;
        redProgress.fillAmount = redTimeLeft / timePerTeam;

        blueText.text = Mathf.RoundToInt(blueTimeLeft) + "s";
        redText.text = Mathf.RoundToInt(redTimeLeft) + "s";
    }
}
