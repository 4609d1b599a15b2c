// Part of the GoKit stand-in: one value a tween moves on its target (a transform's local position,
// anchored position, scale or local rotation). The start value is read when the tween first runs.
using UnityEngine;

internal abstract class GoTweenProperty
{
	protected readonly bool isRelative;

	protected GoTweenProperty(bool isRelative)
	{
		this.isRelative = isRelative;
	}

	// Reads the start value from the target.
	public abstract void Init(object target);

	// Sets the target's value at eased progress t (0 = start, 1 = end; may overshoot).
	public abstract void Apply(object target, float t);
}

internal class GoLocalPositionProperty : GoTweenProperty
{
	readonly Vector3 value;
	Vector3 start;
	Vector3 end;

	public GoLocalPositionProperty(Vector3 value, bool isRelative) : base(isRelative) { this.value = value; }

	public override void Init(object target)
	{
		start = ((Transform)target).localPosition;
		end = isRelative ? start + value : value;
	}

	public override void Apply(object target, float t)
	{
		((Transform)target).localPosition = start + (end - start) * t;
	}
}

internal class GoAnchoredPositionProperty : GoTweenProperty
{
	readonly Vector2 value;
	Vector2 start;
	Vector2 end;

	public GoAnchoredPositionProperty(Vector2 value, bool isRelative) : base(isRelative) { this.value = value; }

	public override void Init(object target)
	{
		start = ((RectTransform)target).anchoredPosition;
		end = isRelative ? start + value : value;
	}

	public override void Apply(object target, float t)
	{
		((RectTransform)target).anchoredPosition = start + (end - start) * t;
	}
}

internal class GoScaleProperty : GoTweenProperty
{
	readonly Vector3 value;
	Vector3 start;
	Vector3 end;

	public GoScaleProperty(Vector3 value, bool isRelative) : base(isRelative) { this.value = value; }

	public override void Init(object target)
	{
		start = ((Transform)target).localScale;
		end = isRelative ? start + value : value;
	}

	public override void Apply(object target, float t)
	{
		((Transform)target).localScale = start + (end - start) * t;
	}
}

internal class GoLocalRotationProperty : GoTweenProperty
{
	readonly Quaternion value;
	Quaternion start;
	Quaternion end;

	public GoLocalRotationProperty(Quaternion value, bool isRelative) : base(isRelative) { this.value = value; }

	public override void Init(object target)
	{
		start = ((Transform)target).localRotation;
		end = isRelative ? start * value : value;
	}

	// Normalised blend of the two rotations along the shorter way round.
	public override void Apply(object target, float t)
	{
		Quaternion b = end;
		if (start.x * b.x + start.y * b.y + start.z * b.z + start.w * b.w < 0f)
			b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
		float x = start.x + (b.x - start.x) * t;
		float y = start.y + (b.y - start.y) * t;
		float z = start.z + (b.z - start.z) * t;
		float w = start.w + (b.w - start.w) * t;
		float length = Mathf.Sqrt(x * x + y * y + z * z + w * w);
		if (length > 0f)
			((Transform)target).localRotation = new Quaternion(x / length, y / length, z / length, w / length);
	}
}
