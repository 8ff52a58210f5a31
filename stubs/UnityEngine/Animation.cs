// Stand-in for the Unity engine (not Unity): animators with parameters, and controllers whose states
// (entered by Play or by a trigger of the state's name) call their StateMachineBehaviours.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public class AnimatorState
    {
        public string name;
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        public AnimatorState[] states = new AnimatorState[0];
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public bool IsName(string stateName) => name == stateName;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        AnimatorState current;

        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = current?.name };

        /// <summary>
        /// A trigger here jumps straight to the state of the same name and runs the exit and enter
        /// callbacks at once, whereas in Unity it only sets a parameter that the controller's
        /// transitions consume.
        /// </summary>
        public void SetTrigger(string name) => Play(name);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            var next = runtimeAnimatorController?.states.FirstOrDefault(s => s.name == stateName);
            if (next == null) return;
            if (current != null)
                foreach (var b in current.behaviours) b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
            current = next;
            foreach (var b in current.behaviours) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
        }
    }
}
