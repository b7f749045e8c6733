//Classes that are inherited by this class can be used as interaction objects in the X-Assault SingleplayerCampaign. (Flags for example are derived from this class).
public abstract class InteractableObject : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Each derived class supplies its own interaction behaviour.
	/// </summary>
	public abstract void Interact();
}
