// Stand-in for the engine's Keyframe: a point of an AnimationCurve with its tangents.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField]
		float m_Time;
		[SerializeField]
		float m_Value;
		[SerializeField]
		float m_InTangent;
		[SerializeField]
		float m_OutTangent;

		public float time { get => m_Time; set => m_Time = value; }
		public float value { get => m_Value; set => m_Value = value; }
		public float inTangent { get => m_InTangent; set => m_InTangent = value; }
		public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
	}
}
