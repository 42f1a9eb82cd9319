// Stand-in for Unity's Matrix4x4 value type (column vectors: m[row][column]).
using NM = System.Numerics.Matrix4x4;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		NM n;
		Matrix4x4(NM n) { this.n = n; }
		public float m00 { get => n.M11; set => n.M11 = value; }
		public float m01 { get => n.M12; set => n.M12 = value; }
		public float m02 { get => n.M13; set => n.M13 = value; }
		public float m03 { get => n.M14; set => n.M14 = value; }
		public float m10 { get => n.M21; set => n.M21 = value; }
		public float m11 { get => n.M22; set => n.M22 = value; }
		public float m12 { get => n.M23; set => n.M23 = value; }
		public float m13 { get => n.M24; set => n.M24 = value; }
		public float m20 { get => n.M31; set => n.M31 = value; }
		public float m21 { get => n.M32; set => n.M32 = value; }
		public float m22 { get => n.M33; set => n.M33 = value; }
		public float m23 { get => n.M34; set => n.M34 = value; }
		public float m30 { get => n.M41; set => n.M41 = value; }
		public float m31 { get => n.M42; set => n.M42 = value; }
		public float m32 { get => n.M43; set => n.M43 = value; }
		public float m33 { get => n.M44; set => n.M44 = value; }
		public static Matrix4x4 identity => new Matrix4x4(NM.Identity);
		public Matrix4x4 inverse => new Matrix4x4(NM.Invert(n, out NM i) ? i : default);
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(a.n * b.n);

		public Vector3 MultiplyPoint(Vector3 p)
		{
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			return new Vector3(m00 * p.x + m01 * p.y + m02 * p.z + m03, m10 * p.x + m11 * p.y + m12 * p.z + m13, m20 * p.x + m21 * p.y + m22 * p.z + m23) / w;
		}

		public static Matrix4x4 TRS(Vector3 p, Quaternion q, Vector3 s) => new Matrix4x4(NM.Transpose(
			NM.CreateScale(s.x, s.y, s.z) * NM.CreateFromQuaternion(new System.Numerics.Quaternion(q.x, q.y, q.z, q.w)) * NM.CreateTranslation(p.x, p.y, p.z)));
	}
}
