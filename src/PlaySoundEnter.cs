/*
 * Each time the animator enters this state, plays a random clip of the chosen sound on a pooled
 * AudioManager source, scaled by volume.
 */
using UnityEngine;

public class PlaySoundEnter : StateMachineBehaviour
{
    [SerializeField] private SoundType sound;
    [SerializeField, Range(0f, 1f)] private float volume = 1f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioManager.Play(sound, 0, true, null, volume);
    }
}
