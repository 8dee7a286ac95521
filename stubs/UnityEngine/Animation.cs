// Stand-in for UnityEngine's animation types: Animator (records parameters), StateMachineBehaviour, Animation and its
// AnimationStates (no playback), AnimationCurve with Keyframes (evaluated).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		internal readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		public void SetInteger(string name, int value) => m_Parameters[name] = value;
	}

	public partial struct AnimatorStateInfo
	{
		public float normalizedTime { get; set; }
	}

	public partial class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public sealed partial class AnimationState
	{
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float length { get; set; }
	}

	// The states come from clips set up in the editor, which are not in the repository.
	public sealed partial class Animation : Behaviour, IEnumerable
	{
		internal readonly List<AnimationState> m_States = new List<AnimationState>();
		public IEnumerator GetEnumerator() => m_States.GetEnumerator();
	}

	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;
	}

	[Serializable]
	public partial class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Keys;
		public AnimationCurve(params Keyframe[] keys) { m_Keys = (Keyframe[])keys.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
		// Cubic Hermite between the keys around the time; clamped outside.
		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[m_Keys.Length - 1].time) return m_Keys[m_Keys.Length - 1].value;
			int i = 0;
			while (time > m_Keys[i + 1].time) i++;
			Keyframe a = m_Keys[i], b = m_Keys[i + 1];
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
