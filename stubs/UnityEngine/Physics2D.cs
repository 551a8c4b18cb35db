// Stand-in for the Unity engine: 2D physics bodies that keep the values set on them (nothing is simulated).
using System;

namespace UnityEngine;

public static class Physics2D {
	public static bool autoSimulation { get; set; } = true;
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
}
