using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 1591

/// <summary>
/// A boid with flocking behaviours and some customisable parameters.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Boid : MonoBehaviour {
    [Header("Movement")]
    public float initialSpeed = 0f;
    public float maximumSpeed;
    public float maximumForce;
    public float orientationSmoothing;
    [Header("Sense")]
    public float fieldOfView;
    public bool useFieldOfView = false;
    [Header("Death")]
    public bool diesOnCollision;
    public bool diesOnNeighborCollision = false;
    public float deathBounce;
    [HideInInspector] public bool dead = false;
    [Header("Group")]
    public int group = 0;
    [Header("Animation")]
    public Transform mesh;
	public float animationSpeedScale;

    [HideInInspector]
	public HashSet<Boid> neighborhood = new HashSet<Boid>();
    [HideInInspector]
	public List<Boid> visibleNeighbors = new List<Boid>();
    float fieldOfViewCos;


	public Vector3 SeekForce(Vector3 position, float force, bool normalized) {
		Vector3 direction = position - rigidbody.position;
		if (normalized) {
			direction.Normalize();
		}
		return force * direction;
	}


	public Vector3 RepelForce(Vector3 position, float force, bool normalized) {
		return -SeekForce(position, force, normalized);
	}


	/// <summary>
	/// Computes the acceleration required to change the current velocity in the
	/// given direction.
	/// </summary>
	/// <remarks>
	/// The computed acceleration is clamped by <c>maximumForce</c>.
	/// </remarks>
	/// <param name="direction">The direction of the new velocity.</param>
	/// <param name="desired">The magnitude of the new velocity.</param>
	public Vector3 Steer(Vector3 direction, float desired) {
		if (direction == Vector3.zero) {
			return Vector3.zero;
		}

		// Only the part of the current velocity already along the wanted direction counts. If the
		// boid already moves that fast in that direction, the push is zero.
		float difference = Vector3.Dot(direction.normalized, rigidbody.velocity);
		float magnitude = Mathf.Max(desired - difference, 0);

		// The push is never negative, so a boid going faster than the rule's speed is not braked
		// along that direction.
		return Vector3.ClampMagnitude(direction * magnitude, maximumForce);
	}


	public bool AbleToSee(Vector3 position) {
		if (useFieldOfView) {
			Vector3 direction = position - rigidbody.position;
			direction.Normalize();
			// The fov is a half-angle measured from forward. With fieldOfView 90 the cosine is 0,
			// so everything in front of the sideways plane is visible.
			return Vector3.Dot(transform.forward, direction) >= fieldOfViewCos;
		}
		return true;
	}


	void Start() {
        // Cached once at start, so changing fieldOfView at runtime has no effect on AbleToSee.
        fieldOfViewCos = Mathf.Cos(fieldOfView * Mathf.Deg2Rad);
        
		// Slide the animation a littlebit
		mesh.animation["Fly"].time = Random.value * mesh.animation["Fly"].length;
		
		rigidbody.velocity = initialSpeed * transform.forward;
	}

	void FixedUpdate() {
		// Rebuilt every physics step before the rules run, because the rules read this list rather
		// than the neighborhood.
		visibleNeighbors.Clear();
		foreach (var neighbor in neighborhood) {
			if (neighbor.dead) {
				continue;
			}

			// Dead boids and boids of another group are skipped, so alignment and cohesion ignore
			// them.
			if (AbleToSee(neighbor.rigidbody.position) && neighbor.group == group) {
				visibleNeighbors.Add(neighbor);
			}
		}

		Vector3 accumulated = Vector3.zero;
		// Each rule's direction becomes a clamped steering force before weighting. The weighted
		// sum itself is not clamped again.
		foreach (var rule in GetComponents<BoidRule>()) {
			if (rule.enabled) {
				Vector3 steer = Steer(rule.Compute(), rule.speed);
				accumulated += steer * rule.weight;
			}
		}

		// The force goes straight into the velocity, as AddForce would only apply it in the physics
		// step after the clamp. So the cap holds even when several rules add up.
		rigidbody.velocity = Vector3.ClampMagnitude(
				rigidbody.velocity + accumulated * Time.fixedDeltaTime / rigidbody.mass, maximumSpeed);

		// At zero velocity this is the zero vector, which LookRotation cannot use as a facing.
		Vector3 direction = rigidbody.velocity.normalized;
		if (direction != Vector3.zero) {
			transform.rotation = Quaternion.Slerp(transform.rotation,
					Quaternion.LookRotation(direction, Vector3.up),
					orientationSmoothing * Time.deltaTime);
		}
		// The wing flap rate scales with speed. For example, speed 4 with scale 0.5 plays Fly at
		// double rate.
		mesh.animation["Fly"].speed = rigidbody.velocity.magnitude * animationSpeedScale;
	}

	void OnDrawGizmosSelected() {
        float angle = fieldOfView * Mathf.Deg2Rad;
		Vector3 left  = Mathf.Cos(-angle) * transform.forward + Mathf.Sin(-angle) * transform.right;
		Vector3 right = Mathf.Cos( angle) * transform.forward + Mathf.Sin( angle) * transform.right;

		Gizmos.DrawLine(transform.position, transform.position + left);

		Vector3 previous = left;
		for (float a = -angle; a < angle; a += 0.3f) {
			Vector3 next = Mathf.Cos(a) * transform.forward + Mathf.Sin(a) * transform.right;
			Gizmos.DrawLine(transform.position + previous, transform.position + next);
			previous = next;
		}
		Gizmos.DrawLine(transform.position + previous, transform.position + right);
		Gizmos.DrawLine(transform.position + right, transform.position);
	}

    void OnTriggerEnter(Collider collider) {
        Boid neighbor = collider.GetComponent<Boid>();
        // Only solid boid colliders count, so another boid's sense trigger does not add it twice
        // or add it early.
        if (neighbor != null && !collider.isTrigger) {
			neighborhood.Add(neighbor);
		}
	}

	void OnTriggerExit(Collider collider) {
        Boid neighbor = collider.GetComponent<Boid>();
		if (neighbor != null && !collider.isTrigger) {
			neighborhood.Remove(neighbor);
		}
	}

	void OnCollisionEnter(Collision collision) {
		// Check if the collided object is a boid
        Boid neighbor = collision.collider.GetComponent<Boid>();
		// Boid-on-boid hits and hits on other objects are controlled by separate flags.
		if ((neighbor != null && diesOnNeighborCollision) || (neighbor == null && diesOnCollision)) {
			// Bounce opposite to the collision location
			ContactPoint contact = collision.contacts[0];
			// The bounce grows with how hard the impact was along the contact normal.
			Vector3 bounceForce = contact.normal * (Vector3.Dot(collision.relativeVelocity, contact.normal) * deathBounce);
			rigidbody.AddForce(bounceForce, ForceMode.Impulse);
			rigidbody.useGravity = true;

			mesh.animation.CrossFade("Dead", 1.5f, PlayMode.StopAll);
            dead = true;
            
            // Disable all behavoir
            enabled = false;
		}
	}
}
