/*
 * AudioManager indexes sounds by (int)SoundType, so their order must follow the enum.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "SoundsSO", menuName = "Scriptable Objects/SoundsSO")]
public class SoundsSO : ScriptableObject
{
    public SoundEvent[] sounds;
}
