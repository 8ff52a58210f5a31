/*
 * Each time the animator leaves this state, plays a random clip of the chosen sound on a pooled
 * AudioManager source, scaled by volume.
 */
using UnityEngine;

public class PlaySoundExit : StateMachineBehaviour
{
    [SerializeField] private SoundType sound;
    [SerializeField, Range(0f, 1f)] private float volume = 1f;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioManager.Play(sound, 0, true, null, volume);
    }
}
