// Stand-in for the Unity engine (UnityEngine): 2D colliders, Rigidbody2D and Physics2D queries computed over the live colliders; 3D box colliders and ray casts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		[SerializeField] internal Vector2 m_offset;
		[SerializeField] internal bool m_isTrigger;
		public Vector2 offset { get { return m_offset; } set { m_offset = value; } }
		public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }
		public Bounds bounds { get { Shape s = GetShape(); return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), s.Extents * 2f); } }

		internal abstract Shape GetShape();
		internal bool Live => !m_destroyed && m_Enabled && m_gameObject.activeInHierarchy;
		internal Vector2 Center => transform.TransformPoint(m_offset);
	}

	public class CircleCollider2D : Collider2D
	{
		[SerializeField] internal float m_radius = 0.5f;
		public float radius { get { return m_radius; } set { m_radius = value; } }
		internal override Shape GetShape()
		{
			Vector3 s = transform.lossyScale;
			return new Shape { circle = true, c = Center, r = m_radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)) };
		}
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] internal Vector2 m_size = new Vector2(1f, 1f);
		public Vector2 size { get { return m_size; } set { m_size = value; } }
		internal override Shape GetShape()
		{
			Vector3 s = transform.lossyScale; Quaternion q = transform.rotation;
			return new Shape { c = Center, ux = ((Vector2)(q * Vector3.right)).normalized, uy = ((Vector2)(q * Vector3.up)).normalized,
				hx = m_size.x * 0.5f * Math.Abs(s.x), hy = m_size.y * 0.5f * Math.Abs(s.y) };
		}
	}

	// A world-space circle (c, r) or oriented box (c, axes ux/uy, half sizes hx/hy).
	internal struct Shape
	{
		public bool circle;
		public Vector2 c, ux, uy;
		public float r, hx, hy;
		Vector2 Local(Vector2 p) { Vector2 d = p - c; return new Vector2(Vector2.Dot(d, ux), Vector2.Dot(d, uy)); }
		Vector2 World(Vector2 l) => c + ux * l.x + uy * l.y;
		public Vector2 Extents => circle ? new Vector2(r, r) : new Vector2(Math.Abs(ux.x) * hx + Math.Abs(uy.x) * hy, Math.Abs(ux.y) * hx + Math.Abs(uy.y) * hy);
		public bool Contains(Vector2 p) => OverlapsCircle(p, 0f);
		public bool OverlapsCircle(Vector2 p, float radius)
		{
			if (circle) return (p - c).sqrMagnitude <= (r + radius) * (r + radius);
			Vector2 l = Local(p);
			Vector2 q = new Vector2(Mathf.Clamp(l.x, -hx, hx), Mathf.Clamp(l.y, -hy, hy));
			return (l - q).sqrMagnitude <= radius * radius;
		}
		// Against an axis-aligned area: the closest point for a circle, separating axes for a box.
		public bool OverlapsArea(Vector2 min, Vector2 max)
		{
			if (circle) { Vector2 q = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y)); return (q - c).sqrMagnitude <= r * r; }
			Vector2 e = Extents;
			if (c.x + e.x < min.x || c.x - e.x > max.x || c.y + e.y < min.y || c.y - e.y > max.y) return false;
			Vector2 ac = (min + max) * 0.5f, ah = (max - min) * 0.5f;
			foreach (Vector2 axis in new[] { ux, uy })
			{
				float proj = Math.Abs(axis.x) * ah.x + Math.Abs(axis.y) * ah.y;
				float mine = axis == ux ? hx : hy;
				if (Math.Abs(Vector2.Dot(ac - c, axis)) > proj + mine) return false;
			}
			return true;
		}

		// Sweeps a circle of radius rad from o along unit dir d: the distance to first contact, its normal and contact point.
		public bool Cast(Vector2 o, float rad, Vector2 d, float max, out float t, out Vector2 normal, out Vector2 point)
		{
			t = float.PositiveInfinity; normal = Vector2.zero; point = Vector2.zero;
			float reach = (circle ? r : (float)Math.Sqrt(hx * hx + hy * hy)) + rad;
			Vector2 m = c - o, off = m - d * Mathf.Clamp(Vector2.Dot(m, d), 0f, max);
			if (off.sqrMagnitude > reach * reach) return false;
			if (OverlapsCircle(o, rad)) { t = 0f; normal = -d; point = o; return true; }
			if (circle)
			{
				if (!RayCircle(o, d, c, r + rad, out t)) return false;
				normal = (o + d * t - c).normalized; point = c + normal * r;
				return true;
			}
			Vector2 lo = Local(o), ld = new Vector2(Vector2.Dot(d, ux), Vector2.Dot(d, uy));
			Vector2 ln = Vector2.zero, lp = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
				for (int side = -1; side <= 1; side += 2)
				{
					float h = axis == 0 ? hx : hy, other = axis == 0 ? hy : hx;
					float o1 = axis == 0 ? lo.x : lo.y, d1 = axis == 0 ? ld.x : ld.y, o2 = axis == 0 ? lo.y : lo.x, d2 = axis == 0 ? ld.y : ld.x;
					if (d1 * side >= 0f) continue;
					float ft = (side * (h + rad) - o1) / d1;
					if (ft < 0f || ft >= t || Math.Abs(o2 + d2 * ft) > other) continue;
					t = ft;
					ln = axis == 0 ? new Vector2(side, 0) : new Vector2(0, side);
					lp = axis == 0 ? new Vector2(side * h, o2 + d2 * ft) : new Vector2(o2 + d2 * ft, side * h);
				}
			if (rad > 0f)
				foreach (Vector2 corner in new[] { new Vector2(hx, hy), new Vector2(-hx, hy), new Vector2(hx, -hy), new Vector2(-hx, -hy) })
					if (RayCircle(lo, ld, corner, rad, out float ct) && ct < t) { t = ct; ln = (lo + ld * ct - corner).normalized; lp = corner; }
			if (float.IsPositiveInfinity(t)) return false;
			normal = (ux * ln.x + uy * ln.y).normalized; point = World(lp);
			return true;
		}

		static bool RayCircle(Vector2 o, Vector2 d, Vector2 center, float radius, out float t)
		{
			t = 0f;
			Vector2 m = o - center;
			float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - radius * radius;
			if (cc > 0f && b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
			return true;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public Vector2 centroid { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }
	}

	// Kept settings only: the game moves its bodies itself (Mover) and never reads a velocity back.
	public class Rigidbody2D : Component
	{
		[SerializeField] internal bool m_isKinematic;
		[SerializeField] internal float m_gravityScale = 1f, m_drag, m_angularDrag = 0.05f;
		public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }
		public float gravityScale { get { return m_gravityScale; } set { m_gravityScale = value; } }
		public float drag { get { return m_drag; } set { m_drag = value; } }
		public float angularDrag { get { return m_angularDrag; } set { m_angularDrag = value; } }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static IEnumerable<Collider2D> Live(int layerMask)
		{
			foreach (Collider2D c in EngineHost.s_colliders2D.ToArray())
				if (c.Live && (layerMask & (1 << c.m_gameObject.layer)) != 0) yield return c;
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider2D c in Live(layerMask)) if (c.GetShape().Contains(point)) return c;
			return null;
		}
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider2D c in Live(layerMask)) if (c.GetShape().OverlapsCircle(point, radius)) return c;
			return null;
		}
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			List<Collider2D> l = new List<Collider2D>();
			foreach (Collider2D c in Live(layerMask)) if (c.GetShape().OverlapsCircle(point, radius)) l.Add(c);
			return l.ToArray();
		}
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			int n = 0;
			foreach (Collider2D c in OverlapCircleAll(point, radius, layerMask)) { if (n >= results.Length) break; results[n++] = c; }
			return n;
		}
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
		{
			Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y)), max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
			List<Collider2D> l = new List<Collider2D>();
			foreach (Collider2D c in Live(layerMask)) if (c.GetShape().OverlapsArea(min, max)) l.Add(c);
			return l.ToArray();
		}

		// All hits of a circle swept from origin, nearest first (colliders it starts in are hit at distance 0).
		static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			Vector2 d = direction.normalized;
			float max = float.IsInfinity(distance) ? 1e6f : distance;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Live(layerMask))
				if (c.GetShape().Cast(origin, radius, d, max, out float t, out Vector2 n, out Vector2 p) && t <= max)
					hits.Add(new RaycastHit2D { collider = c, point = p, normal = n, centroid = origin + d * t, distance = t, fraction = max > 0f ? t / max : 0f });
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit2D[] hits = CircleCastAll(origin, radius, direction, distance, layerMask);
			return hits.Length > 0 ? hits[0] : new RaycastHit2D();
		}
		public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit2D[] hits = CircleCastAll(origin, radius, direction, distance, layerMask);
			int n = Math.Min(hits.Length, results.Length);
			Array.Copy(hits, results, n);
			return n;
		}
	}

	public abstract class Collider : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// Every collider type that does not override this gets a zero-size box at the object's
		/// position, whereas Unity gives the collider's real world-space box.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		[SerializeField] internal Vector3 m_size = Vector3.one, m_center;
		public Vector3 size { get { return m_size; } set { m_size = value; } }
		public Vector3 center { get { return m_center; } set { m_center = value; } }
		// World box: its center and scaled size (rotation left out, as the game's UI boxes are upright).
		public override Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.TransformPoint(m_center), new Vector3(Math.Abs(m_size.x * s.x), Math.Abs(m_size.y * s.y), Math.Abs(m_size.z * s.z))); } }
	}

	public struct RaycastHit
	{
		/// <summary>
		/// Only the collider is set here, while Unity's hit also carries point, normal and
		/// distance, which this struct does not have.
		/// </summary>
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		// Hits of the ray on the enabled box colliders of active objects (slab test on their world boxes).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in EngineHost.s_colliders.ToArray())
			{
				if (c.m_destroyed || !c.m_Enabled || !c.m_gameObject.activeInHierarchy || (layerMask & (1 << c.m_gameObject.layer)) == 0 || !(c is BoxCollider)) continue;
				Bounds b = c.bounds;
				// Because tmin starts at 0, a ray whose origin lies inside a box is reported as a
				// hit. Unity's Physics ray casts do not detect a collider that contains the ray's
				// origin.
				float tmin = 0f, tmax = maxDistance;
				bool hit = true;
				for (int i = 0; i < 3 && hit; i++)
				{
					float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
					if (Math.Abs(d) < 1e-8f) { hit = o >= lo && o <= hi; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
					hit = tmin <= tmax;
				}
				if (hit) hits.Add(new RaycastHit { collider = c });
			}
			return hits.ToArray();
		}
	}
}
