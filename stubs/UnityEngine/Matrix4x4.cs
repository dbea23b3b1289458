// Stand-in for the engine's Matrix4x4 struct: 4x4 transformation matrices (row mRC, column vectors).
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public float this[int row, int column] {
			get {
				// A combined index row * 4 + column that is negative or above 15 falls to the
				// default case and reads or writes m33 in this stub, unlike Unity, which throws
				// IndexOutOfRangeException.
				switch (row * 4 + column) {
				case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
				case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
				case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
				case 12: return m30; case 13: return m31; case 14: return m32; default: return m33;
				}
			}
			set {
				switch (row * 4 + column) {
				case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
				case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
				case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
				case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; default: m33 = value; break;
				}
			}
		}

		// translation * rotation * scale
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = r.x * s.x; m.m01 = u.x * s.y; m.m02 = f.x * s.z; m.m03 = pos.x;
			m.m10 = r.y * s.x; m.m11 = u.y * s.y; m.m12 = f.y * s.z; m.m13 = pos.y;
			m.m20 = r.z * s.x; m.m21 = u.z * s.y; m.m22 = f.z * s.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++) {
					float sum = 0f;
					for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
					m[i, j] = sum;
				}
			return m;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		// Gauss-Jordan elimination; a singular matrix gives zero
		public Matrix4x4 inverse {
			get {
				float[,] a = new float[4, 8];
				for (int i = 0; i < 4; i++) {
					for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
					a[i, i + 4] = 1f;
				}
				for (int c = 0; c < 4; c++) {
					int pivot = c;
					for (int r = c + 1; r < 4; r++)
						if (Mathf.Abs(a[r, c]) > Mathf.Abs(a[pivot, c])) pivot = r;
					if (Mathf.Abs(a[pivot, c]) < 1E-12f) return new Matrix4x4();
					for (int j = 0; j < 8; j++) { float t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t; }
					float d = a[c, c];
					for (int j = 0; j < 8; j++) a[c, j] /= d;
					for (int r = 0; r < 4; r++) {
						if (r == c) continue;
						float f = a[r, c];
						for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
					}
				}
				Matrix4x4 m = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++) m[i, j] = a[i, j + 4];
				return m;
			}
		}
	}
}
