using UnityEngine;

/// <summary>
/// Holds a set of clips and a volume. GetRandomClip picks a clip uniformly.
/// </summary>
public class AudioClipResource : ScriptableObject 
{

	public AudioClip[] clips;
	public float volume = 1.0f;
	public AudioClip GetRandomClip()
	{
		return clips[Random.Range(0, clips.Length)];
	}
}
