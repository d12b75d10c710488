using UnityEngine;

/// <summary>
/// An axis-aligned rectangle in the world's XY plane. It is kept relative to the object's
/// position, so it follows a moving object; rotation and scale are ignored.
/// </summary>
public class Bounds2D : VALVAVELBehaviour {
	public Vector2 Offset;
	public Vector2 Size = Vector2.one;

	private Vector2 min {
		get {
			return (Vector2)transform.position + Offset - Size / 2f;
		}
	}

	private Vector2 max {
		get {
			return (Vector2)transform.position + Offset + Size / 2f;
		}
	}

	public bool Contains(Vector2 pt) {
		Vector2 lo = min, hi = max;
		return pt.x >= lo.x && pt.x <= hi.x && pt.y >= lo.y && pt.y <= hi.y;
	}

	public bool Intersect(Bounds2D other) {
		Vector2 lo = min, hi = max, otherLo = other.min, otherHi = other.max;
		return lo.x <= otherHi.x && otherLo.x <= hi.x && lo.y <= otherHi.y && otherLo.y <= hi.y;
	}

	public void SetFromWorldCoords(float left, float top, float right, float bottom) {
		Size = new Vector2(right - left, top - bottom);
		Offset = new Vector2((left + right) / 2f, (top + bottom) / 2f) - (Vector2)transform.position;
	}
}
