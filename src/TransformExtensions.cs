using UnityEngine;

public static class TransformExtensions
{
	// Puts the transform exactly on its parent: no offset, no turn, unit scale.
	public static void ResetTransform(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}
}
