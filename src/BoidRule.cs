using UnityEngine;

/// <summary>
/// A flocking rule for boids.
/// </summary>
[RequireComponent(typeof(Boid))]
public abstract class BoidRule : MonoBehaviour {
	public float weight = 1f;
	/// <summary>
	/// This is the desired speed passed to Boid.Steer along the direction from Compute.
	/// </summary>
	public float speed;

	protected Boid boid;


	public abstract Vector3 Compute();

	public virtual void Start() {
		// Set in Start, so Compute must not run before Start. Boid's FixedUpdate only begins after
		// the first frame.
		boid = GetComponent<Boid>();
	}
}


/// <summary>
/// A boid rule for aligning with the own sight range and fov.
/// </summary>
public class BoidRuleAlignment : BoidRule {
	public override Vector3 Compute() {
		Vector3 average = Vector3.zero;
		int count = 0;
		foreach (Boid neighbor in boid.visibleNeighbors) {
			average += neighbor.rigidbody.velocity;
			count++;
		}
		if (count > 0) {
			average /= count;
			// Only the heading is kept, so how fast the neighbours fly does not change the result.
			return average.normalized;
		}
		return Vector3.zero;
	}
}


/// <summary>
/// A boid rule for steering towards the center of a group of neighbors.
/// </summary>
public class BoidRuleCohesion : BoidRule {
	public override Vector3 Compute() {
		Vector3 average = Vector3.zero;
		int count = 0;
		foreach (Boid neighbor in boid.visibleNeighbors) {
			average += neighbor.rigidbody.position;
			count++;
		}
		if (count > 0) {
			average /= count;
			return (average - rigidbody.position).normalized;
		}
		return Vector3.zero;
	}
}


/// <summary>
/// A boid rule for treating aribtrary scene objects as obstacles.
/// </summary>
public class BoidRuleObstacles : BoidRule {
	public float detectionDistance;
	public float raycastRadius;
	public float responseExponent;
	public LayerMask ignoreLayers;

	public override Vector3 Compute() {
		RaycastHit hit;
		if (Physics.SphereCast(rigidbody.position, raycastRadius, transform.forward,
				out hit,
				detectionDistance,
				~ignoreLayers.value)) {
			Vector3 forward = rigidbody.velocity.normalized;
			Vector3 normal = hit.normal;
			Vector3 side = Vector3.Cross(normal, forward).normalized;
			// The value is 0 when moving away from or parallel to the surface, and 1 when heading
			// straight into it.
			float riskFactor = Mathf.Max(-Vector3.Dot(forward, normal), 0f);

			Debug.DrawLine(rigidbody.position, hit.point, Color.gray);
			Debug.DrawRay(hit.point, normal, Color.red);
			Debug.DrawRay(hit.point, side * riskFactor, Color.blue);

			// Predict obstacle movement if it has a rigidbody
			if (hit.rigidbody != null) {
				Vector3 direction = hit.rigidbody.velocity - rigidbody.velocity;
				// This tilts the escape direction by the obstacle's motion relative to this boid.
				normal += direction.normalized;
			}
			// The result is 1 at zero distance and falls to 0 at detectionDistance. A larger
			// exponent makes the response come later and sharper.
			float responseFactor = Mathf.Pow(1 - hit.distance / detectionDistance,
					responseExponent);
			return (normal + side * riskFactor) * responseFactor;
		}
		return Vector3.zero;
	}
}


/// <summary>
/// A boid rule that applies a force in a random direction.
/// </summary>
public class BoidRuleRandom : BoidRule {
	public override Vector3 Compute() {
		return Random.insideUnitSphere;
	}
}


/// <summary>
/// A boid rule for seeking or evading a target object.
/// </summary>
public class BoidRuleSeekOrEvade : BoidRule {
	public Transform target;
	public bool evade;
	public bool interactIfWithinReach;
	public float interactionDistance;
	public float responseExponentPre = 1f;
	public float responseExponentPost = 1f;

	public override Vector3 Compute() {
		if (target != null) {
			float responseFactor = 1f;
			// Apply a force when a distance from the target
			if (interactIfWithinReach) {
				// Deceleration tweaking - more effecient than using Vector3.distance
				Vector3 direction = rigidbody.position - target.position;
				float distance = direction.sqrMagnitude;
				// Outside the reach no force is applied. Comparing squared values avoids a square
				// root for far targets.
				if (distance > interactionDistance * interactionDistance) {
					return Vector3.zero;
				}
				
				distance = Mathf.Sqrt(distance);
				
				// The value is 1 at the target and 0 at the edge. For example, half the distance
				// with both exponents 1 gives 0.5.
				responseFactor = Mathf.Pow(
						1 - Mathf.Pow(distance / interactionDistance,
								responseExponentPre),
						responseExponentPost);
			}
			return (evade ? -1 : 1) * boid.SeekForce(target.position, responseFactor, true);
		}
		return Vector3.zero;
	}
}


/// <summary>
/// A boid rule for avoiding all boids in the neighborhood
/// </summary>
public class BoidRuleSeparation : BoidRule {
	public float separationDistance;
	public float predictionTime = 0.5f;
	public float responseExponent;
	
	float separationDistanceSqr;

	public override void Start() {
		base.Start();
		separationDistanceSqr = Mathf.Pow(separationDistance, 2);
	}

	public override Vector3 Compute() {
		var separation = Vector3.zero;
		int count = 0;
		// Unlike the other rules this uses every neighbour, including unseen and dead ones and
		// those of other groups.
		foreach (Boid other in boid.neighborhood) {
			// Both positions are extrapolated predictionTime ahead, so boids split before they
			// actually get close.
			Vector3 otherPosition = other.rigidbody.position + other.rigidbody.velocity * predictionTime;
			Vector3 boidPosition = rigidbody.position + rigidbody.velocity * predictionTime;
			Vector3 direction = otherPosition - boidPosition;
			float distance = direction.sqrMagnitude;
			// A neighbour at the same predicted position has no direction to push away from.
			if (distance < separationDistanceSqr && distance > 0) {
				distance = Mathf.Sqrt(distance);
				direction /= distance;
				float responseFactor = Mathf.Pow(1 - distance / separationDistance, responseExponent);
				separation -= responseFactor * direction;
				count++;
			}
		}
		if (count > 0) {
			// Averaging keeps a crowded boid's push the same size as a lone one's, no matter how
			// many neighbours are inside the distance.
			separation /= count;
		}
		return separation;
	}
}
