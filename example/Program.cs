/*
 * Main builds a slowly drifting rock, a target and two groups of three boids, then sends Start to
 * every object it made. It then runs 400 fixed steps. Each step sends FixedUpdate to enabled
 * boids, moves every body by its velocity, and lets Contacts turn changed overlaps into trigger
 * and collision messages. The objects and boids lists and the touching set persist across all
 * steps. Every 50 steps it prints each boid's position, speed, visible neighbour count and whether
 * it is dead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Plays the engine's part for a small flock: builds a scene, sends the scripts their messages and
// moves the bodies.
class Program {
	/// <summary>
	/// Only bodies made by Body land here, so the target and the mesh objects are never moved or
	/// checked for contact.
	/// </summary>
	static List<GameObject> objects = new List<GameObject>();
	static List<Boid> boids = new List<Boid>();
	// The collider pairs that overlapped after the last step.
	static HashSet<string> touching = new HashSet<string>();

	/// <summary>
	/// Every body gets gravity off and one solid sphere first. Contacts treats the first
	/// SphereCollider as the solid one, so sensor spheres must be added after this call.
	/// </summary>
	static GameObject Body(string name, Vector3 position, float radius) {
		GameObject body = new GameObject(name);
		body.transform.position = position;
		body.AddComponent<Rigidbody>().useGravity = false;
		body.AddComponent<SphereCollider>().radius = radius;
		objects.Add(body);
		return body;
	}

	static void AddBoid(int group, Vector3 position, Transform target) {
		GameObject body = Body("boid" + boids.Count, position, 0.3f);
		// Layer 8 is the bit set in ignoreLayers below, so the obstacle rule passes over other
		// boids and steers around the rock, as the tests show for an ignored layer.
		body.layer = 8;
		// This second, trigger sphere of radius 4 is the sensing range. Against another boid's 0.3
		// solid sphere it fires when centres are closer than 4.3, and against the rock's 2 when
		// closer than 6.
		SphereCollider sense = body.AddComponent<SphereCollider>();
		sense.isTrigger = true;
		sense.radius = 4f;
		Boid boid = body.AddComponent<Boid>();
		boid.initialSpeed = 3f;
		boid.maximumSpeed = 5f;
		boid.maximumForce = 4f;
		boid.orientationSmoothing = 5f;
		boid.fieldOfView = 120f;
		boid.useFieldOfView = true;
		boid.diesOnCollision = true;
		boid.deathBounce = 1.5f;
		boid.group = group;
		boid.animationSpeedScale = 0.5f;
		boids.Add(boid);

		// The mesh lives on its own object outside objects, so it takes no part in motion or
		// contacts; it carries the Fly and Dead clips.
		Animation animation = new GameObject(body.name + " mesh").AddComponent<Animation>();
		animation.AddClip(new AnimationClip { length = 1f }, "Fly");
		animation.AddClip(new AnimationClip { length = 2f }, "Dead");
		boid.mesh = animation.transform;

		body.AddComponent<BoidRuleAlignment>().speed = 3f;
		body.AddComponent<BoidRuleCohesion>().speed = 3f;
		BoidRuleSeparation separation = body.AddComponent<BoidRuleSeparation>();
		separation.speed = 4f;
		separation.separationDistance = 1.5f;
		BoidRuleObstacles obstacles = body.AddComponent<BoidRuleObstacles>();
		obstacles.speed = 4f;
		obstacles.detectionDistance = 4f;
		obstacles.ignoreLayers.value = 1 << 8;
		body.AddComponent<BoidRuleRandom>().speed = 1f;
		BoidRuleSeekOrEvade seek = body.AddComponent<BoidRuleSeekOrEvade>();
		seek.speed = 4f;
		seek.target = target;
		// Group 0 seeks the target at z 20 and group 1, which starts around it, evades it. With
		// interactIfWithinReach the rule answers only within 40 units.
		seek.evade = group == 1;
		seek.interactIfWithinReach = true;
		seek.interactionDistance = 40f;
	}

	// Sends the messages for the collider pairs that came to overlap or came apart in this step.
	static void Contacts() {
		foreach (GameObject self in objects) {
			foreach (SphereCollider own in self.GetComponents<SphereCollider>()) {
				foreach (GameObject other in objects) {
					SphereCollider solid = other.GetComponent<SphereCollider>();
					Vector3 normal = self.transform.position - other.transform.position;
					bool overlaps = other != self && normal.magnitude < own.radius + solid.radius;
					// The key includes the trigger flag so a boid's sensor and solid sphere track
					// the same other object separately, e.g. boid0Truerock and boid0Falserock.
					string pair = self.name + own.isTrigger + other.name;
					// Nothing is sent while the overlap state is unchanged; an object never
					// overlaps itself, so self pairs always stop here.
					if (overlaps == touching.Contains(pair)) {
						continue;
					}
					if (overlaps) {
						touching.Add(pair);
					} else {
						touching.Remove(pair);
					}
					if (own.isTrigger) {
						self.SendMessage(overlaps ? "OnTriggerEnter" : "OnTriggerExit", solid);
					} else if (overlaps) {
						Collision collision = new Collision();
						collision.collider = solid;
						collision.relativeVelocity = other.GetComponent<Rigidbody>().velocity - self.GetComponent<Rigidbody>().velocity;
						collision.contacts = new ContactPoint[1];
						collision.contacts[0].normal = normal.normalized;
						self.SendMessage("OnCollisionEnter", collision);
					}
				}
			}
		}
	}

	static void Main() {
		GameObject target = new GameObject("target");
		target.transform.position = new Vector3(0, 0, 20);
		// The rock has no Boid, so only the integration loop moves it, drifting 0.3 units a second
		// towards negative z.
		Body("rock", Vector3.zero, 2f).GetComponent<Rigidbody>().velocity = new Vector3(0, 0, -0.3f);
		for (int i = 0; i < 3; i++) {
			AddBoid(0, new Vector3(i * 3, 0, -4 - 3 * i), target.transform);
			AddBoid(1, new Vector3(i - 1, 0, 17 - i), target.transform);
		}
		foreach (GameObject thing in objects) {
			thing.SendMessage("Start");
		}
		// Prints the first boid's gizmo lines once, before any step runs.
		boids[0].gameObject.SendMessage("OnDrawGizmosSelected");

		for (int step = 1; step <= 400; step++) {
			foreach (Boid boid in boids) {
				// The tests show a boid that dies is disabled, so it stops steering here, yet the
				// loop below keeps moving its body.
				if (boid.enabled) {
					boid.gameObject.SendMessage("FixedUpdate");
				}
			}
			foreach (GameObject thing in objects) {
				Rigidbody body = thing.GetComponent<Rigidbody>();
				// Gravity is off for every body at creation; the tests show a dying boid turns it
				// on, so dead boids fall.
				if (body.useGravity) {
					body.velocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
				}
				// The velocity just updated moves the body over one 0.02 second step, so 400 steps
				// cover 8 seconds.
				body.position += body.velocity * Time.fixedDeltaTime;
			}
			// Contacts run after the move, so messages reflect the new positions and reach the
			// scripts before their next FixedUpdate.
			Contacts();
			if (step % 50 == 0) {
				Console.WriteLine("step {0}", step);
				foreach (Boid boid in boids) {
					Console.WriteLine("  {0} group {1} at {2} speed {3:F2} sees {4}{5}", boid.gameObject.name, boid.group,
							boid.rigidbody.position, boid.rigidbody.velocity.magnitude, boid.visibleNeighbors.Count,
							boid.dead ? " dead" : "");
				}
			}
		}
	}
}
