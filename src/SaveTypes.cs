/*
 * Captures a Quad as plain serializable data: its position and rotation go through the two wrapper
 * classes, which store raw components and rebuild engine values through V3 and Q. Alongside these
 * it keeps size, turn and flip state, and for each of four slots whether a real module is present
 * plus that module's style.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Serializer
{
	public float x, y, z;

	public Vector3Serializer(Vector3 v)
	{
		x = v.x;
		y = v.y;
		z = v.z;
	}

	public Vector3 V3 { get { return new Vector3(x, y, z); } }
}

[System.Serializable]
public class QuaternionSerializer
{
	public float x, y, z, w;

	public QuaternionSerializer(Quaternion q)
	{
		x = q.x;
		y = q.y;
		z = q.z;
		w = q.w;
	}

	/// <summary>
	/// Rebuilds the quaternion from the four stored components exactly as saved, without
	/// normalising them.
	/// </summary>
	public Quaternion Q { get { return new Quaternion(x, y, z, w); } }
}

[System.Serializable]
public class QuadData
{
	public Vector3Serializer pos;
	public QuaternionSerializer rot;
	public int kind;
	public int sizeX;
	public int sizeY;
	public bool isMultiSize;
	public bool[] isTurn;
	public bool isFlipped;

	// per slot 0..3: whether a real (not ghost) module is there, and its style
	public bool[] modulePresent;
	public ModuleStyleData[] moduleStyleData;

	public QuadData(Quad quad)
	{
		pos = new Vector3Serializer(quad.transform.position);
		rot = new QuaternionSerializer(quad.transform.rotation);
		kind = quad.kind;
		sizeX = quad.sizeX;
		sizeY = quad.sizeY;
		isMultiSize = quad.isMultiSize;
		isTurn = (bool[])quad.isTurn.Clone(); // a copy, so later turns don't change the undo step
		isFlipped = quad.isFlipped;
		modulePresent = new bool[4];
		moduleStyleData = new ModuleStyleData[4];
		// Reads exactly four slots, so quad.modules must have at least four entries or indexing
		// throws.
		for (int i = 0; i < 4; i++)
		{
			Module module = quad.modules[i];
			modulePresent[i] = module != null && !module.IsGhost;
			// Empty and ghost slots leave moduleStyleData[i] null, so readers must check
			// modulePresent[i] before using it.
			if (modulePresent[i])
				moduleStyleData[i] = new ModuleStyleData(module);
		}
	}
}
