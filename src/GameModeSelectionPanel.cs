using UnityEngine;

/// <summary>
/// The main menu's panel for choosing a game mode; NewsPanel hides it while the news are shown.
/// </summary>
public class GameModeSelectionPanel : MonoBehaviour {
}
