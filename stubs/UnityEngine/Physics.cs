// Stand-in for part of Unity's physics, which is not rebuilt: sphere, box and capsule overlap tests for
// Physics.OverlapSphere, rays cast at sphere and box colliders, and a CharacterController that moves
// without colliding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CollisionFlags
	{
		None = 0,
		CollidedBelow = 4
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	// What the ray hit; no caller reads its details.
	public struct RaycastHit
	{
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>
		/// A Collider subclass that overrides neither test is never found by OverlapSphere and
		/// never hit by Raycast.
		/// </summary>
		internal virtual bool Touches(Vector3 point, float radius)
		{
			return false;
		}

		// Distance along the ray to where it enters the collider; infinity where it misses or starts inside.
		internal virtual float EntryDistance(Ray ray)
		{
			return Mathf.Infinity;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return EntryDistance(ray) <= maxDistance;
		}

		internal static float MaxScale(Transform transform)
		{
			Vector3 scale = transform.lossyScale;
			return Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			return Vector3.Distance(transform.TransformPoint(center), point) <= sphereRadius + radius * MaxScale(transform);
		}

		internal override float EntryDistance(Ray ray)
		{
			float worldRadius = radius * MaxScale(transform);
			Vector3 fromCenter = ray.origin - transform.TransformPoint(center);
			float along = Vector3.Dot(fromCenter, ray.direction);
			float discriminant = along * along - (fromCenter.sqrMagnitude - worldRadius * worldRadius);
			float distance = discriminant < 0f ? -1f : -along - (float)Math.Sqrt(discriminant);
			return distance >= 0f ? distance : Mathf.Infinity;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			Vector3 local = transform.InverseTransformPoint(point);
			Vector3 half = size * 0.5f;
			Vector3 closest = new Vector3(
				Mathf.Clamp(local.x, center.x - half.x, center.x + half.x),
				Mathf.Clamp(local.y, center.y - half.y, center.y + half.y),
				Mathf.Clamp(local.z, center.z - half.z, center.z + half.z));
			return Vector3.Distance(transform.TransformPoint(closest), point) <= sphereRadius;
		}

		// The slabs are crossed in the box's local space, where the ray's parameter stays the world distance.
		internal override float EntryDistance(Ray ray)
		{
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Vector3 step = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
			float[] from = { origin.x, origin.y, origin.z };
			float[] per = { step.x, step.y, step.z };
			float[] low = { center.x - size.x * 0.5f, center.y - size.y * 0.5f, center.z - size.z * 0.5f };
			float[] high = { center.x + size.x * 0.5f, center.y + size.y * 0.5f, center.z + size.z * 0.5f };
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				if (per[axis] == 0f)
				{
					if (from[axis] < low[axis] || from[axis] > high[axis])
					{
						return Mathf.Infinity;
					}
					continue;
				}
				float first = (low[axis] - from[axis]) / per[axis];
				float second = (high[axis] - from[axis]) / per[axis];
				enter = Math.Max(enter, Math.Min(first, second));
				exit = Math.Min(exit, Math.Max(first, second));
			}
			return enter >= 0f && enter <= exit ? enter : Mathf.Infinity;
		}
	}

	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			float scale = MaxScale(transform);
			float halfSegment = Math.Max(0f, height * 0.5f - radius) * scale;
			Vector3 middle = transform.TransformPoint(center);
			Vector3 offset = point - middle;
			float along = Mathf.Clamp(Vector3.Dot(offset, Vector3.up), -halfSegment, halfSegment);
			return Vector3.Distance(middle + Vector3.up * along, point) <= sphereRadius + radius * scale;
		}

		/// <summary>
		/// This always returns None, never CollidedBelow. Unity's Move returns the sides that
		/// touched something during the move.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position = transform.position + motion;
			return CollisionFlags.None;
		}
	}

	public static class Physics
	{
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject gameObject in PlayerLoop.SceneObjects())
			{
				if (!gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component component in gameObject.components)
				{
					Collider collider = component as Collider;
					if (collider != null && !collider.destroyed && collider.enabled && collider.Touches(position, radius))
					{
						found.Add(collider);
					}
				}
			}
			return found.ToArray();
		}
	}
}
