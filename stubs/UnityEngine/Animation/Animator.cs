// Stand-in for Unity's animation classes: Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimatorOverrideController, Avatar, AnimationClip, AnimationEvent and the legacy Animation component.
// Nothing is played: the Animator keeps its parameters and triggers (keyed by Animator.StringToHash), an
// override controller keeps its clips, and the current state is the one the controller starts in (no
// state without a controller).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        /// <summary>Not a Unity API: the state the controller's asset starts in (controllers are not shipped).</summary>
        public string defaultState;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The clip set in place of the named one; null when none is set.</summary>
        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                return m_Clips.TryGetValue(name, out clip) ? clip : null;
            }
            set { m_Clips[name] = value; }
        }
    }

    public class Avatar : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    public sealed class AnimationEvent
    {
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public bool IsName(string name) { return m_Name != null && m_Name == name; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>The CRC-32 of the name's UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }

        public void SetFloat(int id, float value) { m_Floats[id] = value; }

        /// <summary>A bool parameter, or whether a trigger is set and not yet used.</summary>
        public bool GetBool(string name)
        {
            bool value;
            return m_Bools.TryGetValue(StringToHash(name), out value) && value;
        }

        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }

        /// <summary>Sets the trigger; with no state machine running it stays set.</summary>
        public void SetTrigger(string name) { m_Bools[StringToHash(name)] = true; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        /// <summary>Nothing plays, so the animator stays in the state its controller starts in.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            RuntimeAnimatorController controller = runtimeAnimatorController;
            while (controller is AnimatorOverrideController over) controller = over.runtimeAnimatorController;
            return new AnimatorStateInfo { m_Name = controller == null ? null : controller.defaultState };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        /// <summary>Evaluates the animator; nothing to evaluate in the stand-in.</summary>
        public void Update(float deltaTime) { }
    }

    /// <summary>The legacy Animation component: nothing to play, so Play reports false.</summary>
    public class Animation : Behaviour
    {
        public bool Play() { return false; }

        public void Stop() { }

        public void Rewind() { }
    }
}
