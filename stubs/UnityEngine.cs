// A stand-in for the Unity engine, not the engine: it holds only what the scripts in src/, the
// example and the tests call, and its renderer prints each line it would draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

#pragma warning disable 660, 661

namespace UnityEngine {
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) {} }
	public class HideInInspectorAttribute : Attribute {}
	/// <summary>
	/// This attribute does nothing here, and AddComponent adds no required components, while
	/// Unity's AddComponent adds the components a RequireComponent names.
	/// </summary>
	public class RequireComponentAttribute : Attribute { public RequireComponentAttribute(Type type) {} }

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public float sqrMagnitude { get { return Dot(this, this); } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		/// <summary>
		/// Only an exact zero vector gives zero here, while Unity gives zero for any vector shorter
		/// than 1e-5.
		/// </summary>
		public Vector3 normalized { get { return this == zero ? zero : this / magnitude; } }

		public void Normalize() { this = normalized; }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
		public static Vector3 ClampMagnitude(Vector3 v, float max) {
			return v.sqrMagnitude > max * max ? v.normalized * max : v;
		}
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return a + -b; }
		public static Vector3 operator -(Vector3 v) { return -1 * v; }
		public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
		public static Vector3 operator *(float f, Vector3 v) { return v * f; }
		public static Vector3 operator /(Vector3 v, float f) { return v * (1 / f); }
		/// <summary>
		/// Compares exactly, while Unity's Vector3 equality treats vectors closer than about 1e-5
		/// as equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion {
		N.Quaternion q;

		Quaternion(N.Quaternion q) { this.q = q; }

		public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }

		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			if (forward == Vector3.zero) {
				return identity;
			}
			Vector3 z = forward.normalized, x = Vector3.Cross(up, z).normalized;
			if (x == Vector3.zero) {
				x = Vector3.right;
			}
			Vector3 y = Vector3.Cross(z, x);
			return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
					x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, 0, 0, 0, 1)));
		}
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			return new Quaternion(N.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0f, 1f)));
		}
		public static Vector3 operator *(Quaternion rotation, Vector3 v) {
			N.Vector3 n = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), rotation.q);
			return new Vector3(n.X, n.Y, n.Z);
		}
	}

	public static class Mathf {
		public const float Deg2Rad = MathF.PI / 180;

		public static float Max(float a, float b) { return MathF.Max(a, b); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
	}

	public static class Random {
		static System.Random generator = new System.Random();

		public static float value { get { return generator.NextSingle(); } }
		public static Vector3 insideUnitSphere { get {
			Vector3 v;
			do {
				v = new Vector3(value * 2 - 1, value * 2 - 1, value * 2 - 1);
			} while (v.sqrMagnitude > 1);
			return v;
		} }
	}

	public static class Time {
		public static float fixedDeltaTime = 0.02f;

		// Only physics steps run here, so a frame is always a fixed step.
		public static float deltaTime { get { return fixedDeltaTime; } }
	}

	public class GameObject {
		internal static List<GameObject> scene = new List<GameObject>();
		public string name;
		public int layer;
		public Transform transform;
		List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }
		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value) {
			foreach (Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName,
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null) {
					method.Invoke(component, method.GetParameters().Length == 0 ? null : new object[] { value });
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
	}

	public class Behaviour : Component {
		/// <summary>
		/// Only a flag here: disabling stops no messages, while Unity stops calling FixedUpdate on
		/// a disabled behaviour.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {}

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
	}

	public enum ForceMode { Impulse }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1f;
		public bool useGravity = true;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void AddForce(Vector3 force, ForceMode mode) {
			velocity += force / mass;
		}
	}

	public class Collider : Component {
		public bool isTrigger;
	}

	public class SphereCollider : Collider {
		public float radius;
	}

	public struct ContactPoint {
		public Vector3 normal;
	}

	public class Collision {
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
	}

	public struct LayerMask {
		public int value;
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Rigidbody rigidbody;
	}

	public static class Physics {
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit,
				float maxDistance, int layerMask) {
			hit = new RaycastHit();
			bool found = false;
			Vector3 along = direction.normalized;
			foreach (GameObject target in GameObject.scene) {
				if ((layerMask & 1 << target.layer) == 0) {
					continue;
				}
				Vector3 center = target.transform.position;
				foreach (SphereCollider sphere in target.GetComponents<SphereCollider>()) {
					// The swept sphere touches this one at distance t along the way; a sphere that
					// overlaps at the start (c <= 0) is not hit, and a miss makes t NaN.
					Vector3 offset = origin - center;
					float reach = radius + sphere.radius, b = Vector3.Dot(offset, along);
					float c = offset.sqrMagnitude - reach * reach, t = -b - Mathf.Sqrt(b * b - c);
					// Trigger spheres are never hit in this stub, while Unity's casts hit triggers
					// under its default query setting.
					if (!sphere.isTrigger && c > 0 && t >= 0 && t <= maxDistance && (!found || t < hit.distance)) {
						hit.normal = (origin + along * t - center).normalized;
						hit.point = center + hit.normal * sphere.radius;
						hit.distance = t;
						hit.rigidbody = target.GetComponent<Rigidbody>();
						found = true;
					}
				}
			}
			return found;
		}
	}

	public class AnimationClip {
		public float length;
	}

	public class AnimationState {
		public float time, length, speed = 1f;
		internal bool playing;
	}

	public enum PlayMode { StopSameLayer, StopAll }

	public class Animation : Component {
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name] { get { return states.GetValueOrDefault(name); } }

		public void AddClip(AnimationClip clip, string name) {
			states[name] = new AnimationState();
			states[name].length = clip.length;
		}
		/// <summary>
		/// fadeLength is ignored and the switch is instant, while Unity blends over that time.
		/// </summary>
		public void CrossFade(string name, float fadeLength, PlayMode mode) {
			foreach (AnimationState state in states.Values) {
				state.playing &= mode != PlayMode.StopAll;
			}
			this[name].playing = true;
		}
		public bool IsPlaying(string name) { return this[name] != null && this[name].playing; }
	}

	public enum Color { gray, red, blue }

	public static class Gizmos {
		public static void DrawLine(Vector3 from, Vector3 to) {
			Console.WriteLine("gizmo line {0} {1}", from, to);
		}
	}

	public static class Debug {
		public static void DrawLine(Vector3 start, Vector3 end, Color color) {
			Console.WriteLine("debug line {0} {1} {2}", start, end, color);
		}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { DrawLine(start, start + dir, color); }
	}
}
