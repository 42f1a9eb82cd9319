// Stand-in for Unity's AnimationCurve, Keyframe and LayerMask.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float t)
		{
			int n = keys.Length;
			if (n == 0)
			{
				return 0f;
			}
			if (t <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < n; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (t < b.time)
				{
					float d = b.time - a.time, s = (t - a.time) / d, s2 = s * s, s3 = s2 * s;
					return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * d * a.outTangent + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * d * b.inTangent;
				}
			}
			return keys[n - 1].value;
		}
	}

	public struct LayerMask
	{
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "UI2D", "RenderTex", "ShareOnly", "ScratcherCollision" };
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(s_Names, name);
	}
}
