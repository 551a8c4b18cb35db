// Stand-in for the Unity engine: 2D physics without collisions (a Dynamic body falls and spins, Kinematic keeps its values).
using System;

namespace UnityEngine;

public static class Physics2D {
	public static bool autoSimulation { get; set; } = true;
	internal static void Step(float dt) {
		if(autoSimulation && dt > 0) Headless.All<Rigidbody2D>().ForEach(b => b.Step(dt));
	}
}

public enum RigidbodyType2D { Dynamic, Kinematic }
[Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezeRotation = 4 }
public enum ForceMode2D { Impulse }

public class Collider2D : Behaviour { }

// A unit square until points are set.
public class PolygonCollider2D : Collider2D {
	public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
}

// Mass and inertia 1.
public sealed class Rigidbody2D : Component {
	public RigidbodyType2D bodyType { get; set; }
	public RigidbodyConstraints2D constraints { get; set; }
	public bool simulated { get; set; } = true;
	public Vector2 velocity { get; set; }
	public float angularVelocity { get; set; }
	public float gravityScale { get; set; } = 1;
	public Vector2 position {
		get => transform.position;
		set => transform.position = new Vector3(value.x, value.y, transform.position.z);
	}
	public Vector2 worldCenterOfMass => position;
	bool moves => simulated && bodyType == RigidbodyType2D.Dynamic;
	public void AddForce(Vector2 force, ForceMode2D mode) {
		if(moves) velocity += force;
	}
	public void AddTorque(float torque, ForceMode2D mode) {
		if(moves) angularVelocity += torque * 180 / Mathf.PI;
	}
	internal void Step(float dt) {
		if(!moves) return;
		var v = velocity + new Vector2(0, -9.81f) * gravityScale * dt;
		float w = angularVelocity;
		if((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
		if((constraints & RigidbodyConstraints2D.FreezeRotation) != 0) w = 0;
		velocity = v;
		angularVelocity = w;
		transform.position = transform.position + (Vector3)(v * dt);
		transform.rotation = Quaternion.Euler(0, 0, w * dt) * transform.rotation;
	}
}
