/*
 * Checks Boid and its steering rules by sending engine messages directly and reading back
 * velocity, facing, neighbour lists, animation state and each rule's Compute result. MakeBoid
 * builds the fixture each test starts from: a gravity-free body with a 0.5 solid sphere, a Boid
 * with high force and smoothing limits, and a mesh holding a 2-second Fly clip and an empty Dead
 * clip. Expected numbers come from the stub's plain float arithmetic, and AssertNear allows a 1e-4
 * distance between vectors.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// All objects share one scene: the obstacle test, which casts spheres, keeps far from the others.
public class BoidTests {
	static Boid MakeBoid(float x, float y, float z) {
		GameObject body = new GameObject("boid");
		body.transform.position = new Vector3(x, y, z);
		body.AddComponent<Rigidbody>().useGravity = false;
		body.AddComponent<SphereCollider>().radius = 0.5f;
		Boid boid = body.AddComponent<Boid>();
		boid.maximumSpeed = 10f;
		boid.maximumForce = 100f;
		// Set high enough that one FixedUpdate turns the facing fully to the velocity, which the
		// steering test expects.
		boid.orientationSmoothing = 50f;
		boid.mesh = new GameObject("mesh").transform;
		boid.mesh.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { length = 2f }, "Fly");
		boid.mesh.animation.AddClip(new AnimationClip(), "Dead");
		return boid;
	}

	static void Send(Boid boid, string message) { Send(boid, message, null); }
	static void Send(Boid boid, string message, object value) { boid.gameObject.SendMessage(message, value); }

	static void AssertNear(float x, float y, float z, Vector3 actual) {
		Assert.True((new Vector3(x, y, z) - actual).magnitude < 1e-4f, actual.ToString());
	}

	[Fact]
	public void StartSetsVelocityAlongFacingAndSlidesFly() {
		Boid boid = MakeBoid(0, 0, 0);
		boid.initialSpeed = 3f;
		boid.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
		// A time outside the 0 to 2 clip shows whether Start moved it; the test asks only that it
		// lands inside the clip.
		boid.mesh.animation["Fly"].time = -1f;
		Send(boid, "Start");
		AssertNear(3, 0, 0, boid.rigidbody.velocity);
		Assert.InRange(boid.mesh.animation["Fly"].time, 0f, 2f);
	}

	[Fact]
	public void TriggersAddAndRemoveSolidBoidColliders() {
		Boid boid = MakeBoid(0, 0, 0), other = MakeBoid(0, 0, 0);
		SphereCollider solid = other.GetComponent<SphereCollider>();
		other.gameObject.AddComponent<SphereCollider>().isTrigger = true;
		// Neither the other boid's trigger sphere nor a sphere with no Boid behind it joins the
		// neighbourhood. Only a boid's solid collider adds that boid, and exit removes it.
		Send(boid, "OnTriggerEnter", other.GetComponents<SphereCollider>()[1]);
		Send(boid, "OnTriggerEnter", new GameObject("rock").AddComponent<SphereCollider>());
		Assert.Empty(boid.neighborhood);
		Send(boid, "OnTriggerEnter", solid);
		Assert.Equal(new[] { other }, boid.neighborhood);
		Send(boid, "OnTriggerExit", solid);
		Assert.Empty(boid.neighborhood);
	}

	[Fact]
	public void FixedUpdateSeesItsGroupAndSteersByEnabledRules() {
		Boid boid = MakeBoid(0, 0, 0), ahead = MakeBoid(0, 0, 5), dead = MakeBoid(0, 0, 5), stranger = MakeBoid(0, 0, 5);
		dead.dead = true;
		stranger.group = 1;
		boid.useFieldOfView = true;
		boid.fieldOfView = 60f;
		boid.animationSpeedScale = 0.5f;
		// Of four candidates only ahead counts: dead is dead, stranger is in group 1, and the one
		// at z -5 is behind a boid facing +z, outside the 60 degree view.
		boid.neighborhood.UnionWith(new[] { ahead, dead, stranger, MakeBoid(0, 0, -5) });
		BoidRuleSeekOrEvade seek = boid.gameObject.AddComponent<BoidRuleSeekOrEvade>();
		seek.target = new GameObject("target").transform;
		seek.target.position = new Vector3(10, 0, 0);
		seek.speed = 2f;
		seek.weight = 3f;
		BoidRuleRandom random = boid.gameObject.AddComponent<BoidRuleRandom>();
		random.speed = 2f;
		// The random rule is off so the result is exact: seek alone gives speed 2 times weight 3
		// times the 0.02 step, 0.12 along x, and Fly speed is 0.12 times the 0.5 scale, 0.06.
		random.enabled = false;
		Send(boid, "Start");
		Send(boid, "FixedUpdate");
		Assert.Equal(new[] { ahead }, boid.visibleNeighbors);
		AssertNear(2 * 3 * Time.fixedDeltaTime, 0, 0, boid.rigidbody.velocity);
		AssertNear(1, 0, 0, boid.transform.forward);
		Assert.Equal(0.06f, boid.mesh.animation["Fly"].speed, 4);
		// Lowering maximumSpeed below 0.12 caps the next step's speed at exactly 0.05.
		boid.maximumSpeed = 0.05f;
		Send(boid, "FixedUpdate");
		Assert.Equal(0.05f, boid.rigidbody.velocity.magnitude, 4);
	}

	[Fact]
	public void ABoidAtRestKeepsItsFacing() {
		Boid boid = MakeBoid(0, 0, 0);
		// If facing were rebuilt from the zero velocity, the stub's LookRotation would return
		// identity and turn it back to +z.
		boid.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
		Send(boid, "Start");
		Send(boid, "FixedUpdate");
		AssertNear(1, 0, 0, boid.transform.forward);
	}

	[Fact]
	public void SteerPushesWhatIsMissingUpToMaximumForce() {
		Boid boid = MakeBoid(0, 0, 0);
		boid.maximumForce = 3f;
		boid.rigidbody.velocity = new Vector3(2, 0, 0);
		// The expected values fit pushing only what the wanted velocity lacks along its own
		// direction. (2,0,0) already gives 2 along x, so right at 2 needs nothing, while forward
		// at 5 lacks all 5 and is cut to maximumForce 3.
		AssertNear(0, 0, 0, boid.Steer(Vector3.zero, 5f));
		AssertNear(0, 0, 0, boid.Steer(Vector3.right, 2f));
		AssertNear(0, 0, 3, boid.Steer(Vector3.forward, 5f));
	}

	[Fact]
	public void CollisionKillsOnlyAsItsFlagsSay() {
		Boid boid = MakeBoid(0, 0, 0), other = MakeBoid(0, 0, 0);
		boid.deathBounce = 2f;
		boid.diesOnCollision = true;
		boid.rigidbody.velocity = new Vector3(0, 0, 4);
		Collision collision = new Collision();
		collision.collider = other.GetComponent<SphereCollider>();
		collision.relativeVelocity = new Vector3(0, 0, -4);
		collision.contacts = new ContactPoint[1];
		collision.contacts[0].normal = new Vector3(0, 0, -1);
		// A collision with another boid leaves this boid alive although diesOnCollision is set; it
		// kills only a boid whose diesOnNeighborCollision is on.
		Send(boid, "OnCollisionEnter", collision);
		Assert.False(boid.dead);
		other.diesOnNeighborCollision = true;
		Send(other, "OnCollisionEnter", collision);
		Assert.True(other.dead);

		// A sphere with no Boid counts as an obstacle, so diesOnCollision alone decides. A death
		// disables the boid, turns gravity on, plays Dead and sends it back at 4 along -z.
		collision.collider = new GameObject("rock").AddComponent<SphereCollider>();
		boid.diesOnCollision = false;
		Send(boid, "OnCollisionEnter", collision);
		Assert.False(boid.dead);
		boid.diesOnCollision = true;
		Send(boid, "OnCollisionEnter", collision);
		Assert.True(boid.dead && !boid.enabled && boid.rigidbody.useGravity && boid.mesh.animation.IsPlaying("Dead"));
		AssertNear(0, 0, -4, boid.rigidbody.velocity);
	}

	[Fact]
	public void GizmoDrawsAClosedFanOverTheFieldOfView() {
		Boid boid = MakeBoid(1, 2, 3);
		boid.fieldOfView = 90f;
		// With this facing the stub's transform.right is (0, 0, -1), so (1, 2, 4) and (1, 2, 2)
		// are one unit to either side of the boid.
		boid.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		Send(boid, "OnDrawGizmosSelected");
		Console.SetOut(console);
		// Trim here and the Trim on each end point drop a trailing carriage return where the
		// console writes CRLF.
		string[] lines = output.ToString().Trim().Split('\n');
		Assert.StartsWith("gizmo line (1.00, 2.00, 3.00) (1.00, 2.00, 4.00)", lines[0]);
		Assert.StartsWith("gizmo line (1.00, 2.00, 2.00) ", lines[lines.Length - 1]);
		string previous = "(1.00, 2.00, 3.00)";
		// Each line must start where the last one ended and the chain must end back at the boid,
		// so the fan forms one closed outline.
		foreach (string line in lines) {
			Assert.StartsWith("gizmo line " + previous + " ", line);
			// Skipping past ") (" keeps the second point, the end of this line.
			previous = line.Substring(line.IndexOf(") (") + 2).Trim();
		}
		Assert.Equal("(1.00, 2.00, 3.00)", previous);
	}

	[Fact]
	public void AlignmentFollowsTheMeanHeadingOfVisibleNeighbors() {
		Boid boid = MakeBoid(0, 0, 0), a = MakeBoid(0, 0, 0), b = MakeBoid(0, 0, 0);
		BoidRuleAlignment alignment = boid.gameObject.AddComponent<BoidRuleAlignment>();
		Send(boid, "Start");
		// With no visible neighbours the rule gives zero.
		AssertNear(0, 0, 0, alignment.Compute());
		a.rigidbody.velocity = new Vector3(4, 0, 0);
		b.rigidbody.velocity = new Vector3(0, 2, 0);
		boid.visibleNeighbors.AddRange(new[] { a, b });
		// Velocities (4,0,0) and (0,2,0) average to (2,1,0), whose direction is (0.8944, 0.4472,
		// 0).
		AssertNear(0.8944f, 0.4472f, 0, alignment.Compute());
	}

	[Fact]
	public void CohesionHeadsForTheCentreOfVisibleNeighbors() {
		Boid boid = MakeBoid(1, 1, 1);
		BoidRuleCohesion cohesion = boid.gameObject.AddComponent<BoidRuleCohesion>();
		Send(boid, "Start");
		boid.visibleNeighbors.AddRange(new[] { MakeBoid(3, 1, 1), MakeBoid(1, 5, 1) });
		// The neighbours' centre (2,3,1) lies (1,2,0) from the boid, whose direction is (0.4472,
		// 0.8944, 0).
		AssertNear(0.4472f, 0.8944f, 0, cohesion.Compute());
	}

	[Fact]
	public void ObstaclesPushAwayFromSolidSpheresAheadWithinReach() {
		// At x 1000 the casts stay far from every object other tests put in the shared scene.
		Boid boid = MakeBoid(1000, 0, 0);
		BoidRuleObstacles obstacles = boid.gameObject.AddComponent<BoidRuleObstacles>();
		obstacles.detectionDistance = 10f;
		obstacles.raycastRadius = 0.5f;
		obstacles.responseExponent = 1f;
		obstacles.ignoreLayers.value = 1 << 9;
		GameObject rock = new GameObject("rock");
		rock.AddComponent<SphereCollider>().radius = 1f;
		Send(boid, "Start");
		rock.transform.position = new Vector3(1000, 0, 5);
		// For a cast ahead along +z with reach 1 + 0.5, the stub finds t = 5 − 1.5 = 3.5 for the
		// rock at z 5 and t = 1.5 at z 3. The expected values fit 1 − t / 10 along the hit normal
		// (0, 0, -1).
		AssertNear(0, 0, -0.65f, obstacles.Compute());
		rock.transform.position = new Vector3(1000, 0, 3);
		AssertNear(0, 0, -0.85f, obstacles.Compute());
		rock.layer = 9;
		// An ignored layer, a rock 12 ahead (t = 10.5, beyond 10) and a rock behind all give zero.
		// The boid's own spheres overlap the cast's start and are never hit.
		AssertNear(0, 0, 0, obstacles.Compute());
		rock.layer = 0;
		rock.transform.position = new Vector3(1000, 0, 12);
		AssertNear(0, 0, 0, obstacles.Compute());
		rock.transform.position = new Vector3(1000, 0, -3);
		AssertNear(0, 0, 0, obstacles.Compute());
	}

	[Fact]
	public void RandomGivesPointsInsideTheUnitSphere() {
		BoidRuleRandom random = MakeBoid(0, 0, 0).gameObject.AddComponent<BoidRuleRandom>();
		Vector3 point = random.Compute();
		// The second draw must differ from the first, so the rule draws afresh on each call.
		Assert.True(point.magnitude <= 1f && point != random.Compute());
	}

	[Fact]
	public void SeekOrEvadeAnswersTheTargetWithinReach() {
		Boid boid = MakeBoid(0, 0, 0);
		BoidRuleSeekOrEvade seek = boid.gameObject.AddComponent<BoidRuleSeekOrEvade>();
		seek.target = new GameObject("target").transform;
		seek.target.position = new Vector3(0, 0, 4);
		Send(boid, "Start");
		// Seek gives the unit direction to the target 4 ahead and evade its opposite. Within reach
		// 8 the result is halved at distance 4, and with reach 3 the target is out of reach and
		// gives zero.
		AssertNear(0, 0, 1, seek.Compute());
		seek.evade = true;
		AssertNear(0, 0, -1, seek.Compute());
		seek.interactIfWithinReach = true;
		seek.interactionDistance = 8f;
		AssertNear(0, 0, -0.5f, seek.Compute());
		seek.interactionDistance = 3f;
		AssertNear(0, 0, 0, seek.Compute());
	}

	[Fact]
	public void SeparationAveragesPushesFromPredictedNeighbors() {
		Boid boid = MakeBoid(0, 0, 0), coming = MakeBoid(0, 0, 3);
		BoidRuleSeparation separation = boid.gameObject.AddComponent<BoidRuleSeparation>();
		separation.separationDistance = 2f;
		separation.responseExponent = 1f;
		Send(boid, "Start");
		coming.rigidbody.velocity = new Vector3(0, 0, -4);
		boid.neighborhood.UnionWith(new[] { MakeBoid(1, 0, 0), MakeBoid(0, 0, 5), coming });
		// With responseExponent 1, the expected (-0.25, 0, -0.25) fits the average of two pushes
		// of 0.5. One comes from the still neighbour 1 unit away along x, inside distance 2, and
		// one from the neighbour at z 3 closing at 4 units a second; the still one at z 5 stays
		// out of reach.
		AssertNear(-0.25f, 0, -0.25f, separation.Compute());
	}

	[Fact]
	public void SeparationIgnoresANeighborAtTheSameSpot() {
		Boid boid = MakeBoid(0, 0, 0), twin = MakeBoid(0, 0, 0);
		boid.initialSpeed = 1f;
		boid.gameObject.AddComponent<BoidRuleSeparation>().separationDistance = 2f;
		boid.neighborhood.Add(twin);
		Send(boid, "Start");
		twin.rigidbody.velocity = boid.rigidbody.velocity;
		Send(boid, "FixedUpdate");
		// The twin shares position and velocity, yet the boid keeps its start velocity (0,0,1), so
		// a neighbour at zero distance adds no push.
		AssertNear(0, 0, 1, boid.rigidbody.velocity);
	}
}
