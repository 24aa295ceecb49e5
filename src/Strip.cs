/*
 * Builds a flat strip of whole tiles as a grid of Quad objects whose flip alternates in a checker
 * pattern, offset by oddShift and yOddShift so the pattern matches neighbouring strips. Init
 * allocates the state, registers the strip in Global.inst.strips and sizes it; Start only falls
 * back to a 1x1 strip when Init was not called first. Edge handles resize the strip so the
 * opposite edge stays in place. Rotation handles grow a ghost strip out of an edge at an angle.
 * While dragging, one scaled model replaces the quads, which are rebuilt on release before Global
 * is notified.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS0618

public class Strip : MonoBehaviour
{
	/// <summary>
	/// x and y are tile counts along local right and up; z stays 1, so Vector3.Scale with a unit
	/// axis picks out a single dimension.
	/// </summary>
	public Vector3 size { get; private set; }
	private Strip[] connections;    // by AxisID: 0 right, 1 left, 2 up, 3 down
	private int[] connectorKind;        // 0 forward, 1 backward, -1 not connected
	/// <summary>
	/// Per-edge flags read in CreateQuads: 3 marks the first column, 1 the last column, 2 the first
	/// row and 0 the last row; Init sets all four to true.
	/// </summary>
	public bool[] isTurn;
	/// <summary>
	/// oddShift inverts every tile's checker parity and yOddShift inverts the row parity, so moved
	/// edges keep the pattern aligned.
	/// </summary>
	public bool oddShift;
	public bool yOddShift;

	private bool showHandles;
	private bool inited;
	private List<DragHandle> handles;
	private List<DragHandle> rotHandles;

	public GameObject model;
	private List<Quad> quads;
	private Material mat;

	private bool dragMode;
	private bool dragInvalid;
	/// <summary>
	/// Strip spawned by a rotation handle; it is resized in OnRotDrag and kept or destroyed in
	/// OnRotDragEnd.
	/// </summary>
	private Strip ghostStrip;
	/// <summary>
	/// True when the ghost grows along its x (the handle is on a left or right edge), false when it
	/// grows along its y.
	/// </summary>
	private bool rotDragX;

	void Start()
	{
		if (!inited)
		{
			Init(transform.position, transform.rotation, 1, 1, true);
		}
	}

	public void Init(Vector3 pos, Quaternion rot, float sx, float sy, bool _showHandles)
	{
		// Arrays must exist before ResetConnections writes into them.
		connections = new Strip[4];
		connectorKind = new int[4];
		isTurn = new bool[4];

		for (int j = 0; j < 4; j++)
			isTurn[j] = true;


		ResetConnections();

		// The material must be set before SetSize, because UpdateModel writes its texture scale.
		InitModel();

		showHandles = _showHandles;

		if (showHandles)
			CreateDragHandles();

		// Position and rotation are set before SetSize, since quads are placed with
		// TransformPoint.
		transform.position = pos;
		transform.rotation = rot;

		SetSize(sx, sy);

		Global.inst.strips.Add(this);

		inited = true;
	}

	public void Destroy()
	{
		// Unregistering before CheckAllStripConnections keeps other strips from linking to this
		// one again.
		Global.inst.strips.Remove(this);

		ClearQuads();
		Destroy(gameObject);

		Global.inst.CheckAllStripConnections();
	}

	private void CreateDragHandles()
	{
		handles = new List<DragHandle>();
		// Creation order right, left, up, down makes handles[j] and rotHandles[j] match the
		// connection indices.
		CreateDragHandle(Vector3.right);
		CreateDragHandle(-Vector3.right);
		CreateDragHandle(Vector3.up);
		CreateDragHandle(-Vector3.up);

		rotHandles = new List<DragHandle>();
		CreateRotHandle();
		CreateRotHandle();
		CreateRotHandle();
		CreateRotHandle();
	}

	void CreateDragHandle(Vector3 axis)
	{
		DragHandle handle = GameObject.Instantiate(Global.inst.dragHandlePrefab).GetComponent<DragHandle>();
		handle.isSpheric = false;
		handle.minVal = 0;
		handle.maxVal = 10;
		handle.handleOffset = 1 * Global.inst.scale;
		handle.OnDragEvent += OnDrag;
		handle.OnDragBeginEvent += OnDragBegin;
		handle.OnDragEndEvent += OnDragEnd;
		handles.Add(handle);

		// The handle starts with a value equal to the strip size along its axis.
		handle.Init(transform, Vector3.zero, axis, SizeByAxis(axis));
	}

	void CreateRotHandle()
	{
		DragHandle handle = GameObject.Instantiate(Global.inst.dragHandlePrefab).GetComponent<DragHandle>();
		handle.isSpheric = false;
		handle.minVal = 0;
		handle.maxVal = 10;
		handle.handleOffset = 0.25f * Global.inst.scale;
		handle.OnDragEvent += OnRotDrag;
		handle.OnDragBeginEvent += OnRotDragBegin;
		handle.OnDragEndEvent += OnRotDragEnd;
		rotHandles.Add(handle);

		// Axis and position are zero here and are assigned in UpdateDragHandles.
		handle.Init(transform, Vector3.zero, Vector3.zero, 0);
	}

	public void UpdateDragHandles()
	{
		if (!showHandles)
			return;

		for (int j = 0; j < 4; j++)
		{
			// already connected, hide both handle
			if (connections[j] != null)
			{
				if (!handles[j].isDragging)
					handles[j].gameObject.SetActive(false);
				else
				{
					// A connection formed during a drag caps maxVal at the current value, so the
					// strip cannot grow past the joined edge.
					handles[j].maxVal = handles[j].Val;
				}

				if (!rotHandles[j].isDragging)
					rotHandles[j].gameObject.SetActive(false);
			}
			// not connected, show drag handle
			else
			{
				handles[j].gameObject.SetActive(true);
				handles[j].maxVal = 10;
				rotHandles[j].gameObject.SetActive(true);

				// setup rot hanlde

				AxisID aId = (AxisID)j;
				Vector3 axis = Global.IdToAxis(aId);


				// setup drag handle
				int size = IntSizeByAxis(axis);
				DragHandle dragHandle = handles[j];
				// The handle is measured from the opposite edge, so its value is the full size;
				// for example, width 4 on the right axis gives Pos -2 and Val 4.
				dragHandle.Pos = -axis * size * 0.5f;
				dragHandle.Val = size;

				DragHandle rotHandle = rotHandles[j];

				// Sign picks whether the rotation axis tilts toward +forward or -forward,
				// following edge size parity and the shift flags; for example, on AxisID.x with
				// size 4 and no shifts, sign is -1.
				float sign = 1;
				if (aId == AxisID.x)
				{
					if (size % 2 == 0)
						sign *= -1;

					if (oddShift ^ yOddShift)
						sign *= -1;
				}
				else if (aId == AxisID.y)
				{
					if (size % 2 == 0)
						sign *= -1;

					if (yOddShift)
						sign *= -1;
				}

				if (aId == AxisID.mx)
				{
					if (oddShift ^ yOddShift)
						sign *= -1;
				}
				else if (aId == AxisID.my)
				{
					if (yOddShift)
						sign *= -1;
				}

				// The result points halfway between the edge direction and ±forward, so the ghost
				// leaves the strip at an angle.
				rotHandle.axis = (axis + Vector3.forward * sign).normalized;
				rotHandle.Pos = axis * SizeByAxis(axis) * 0.5f;
				rotHandle.Val = 0;
			}
		}
	}

	void InitModel()
	{
		quads = new List<Quad>();
		SetMaterial(Global.inst.IsDraftMode ? Global.inst.stripMatDraft : Global.inst.stripMatNonDraft);
	}

	int IntSizeByAxis(Vector3 axis)
	{
		return Mathf.RoundToInt(SizeByAxis(axis));
	}

	public int IntSizeX()
	{
		return Mathf.RoundToInt(size.x);
	}
	public int IntSizeY()
	{
		return Mathf.RoundToInt(size.y);
	}
	float SizeByAxis(Vector3 axis)
	{
		// The magnitude drops the axis sign; size (3,5,1) with axis (-1,0,0) gives 3.
		return Vector3.Scale(size, axis).magnitude;
	}

	public void SetDragMode(bool _dragMode)
	{
		// Skipping repeated calls avoids destroying and rebuilding every quad.
		if (dragMode == _dragMode)
			return;

		dragMode = _dragMode;
		dragInvalid = false;
		UpdateModel();
	}

	public void SetSize(float sx, float sy)
	{
		size = new Vector3(sx, sy, 1);

		UpdateModel();
		UpdateDragHandles();
	}

	void UpdateModel()
	{
		// In drag mode the single model stands in for the grid; mainTextureScale repeats the
		// texture once per tile.
		model.transform.localScale = size * Global.inst.scale;
		mat.mainTextureScale = size;

		if (dragMode)
		{
			model.gameObject.SetActive(true);
			ClearQuads();
		}
		else
		{
			model.gameObject.SetActive(false);
			CreateQuads();
		}
	}

	public void ClearQuads()
	{
		foreach (Quad q in quads)
		{
			q.Destroy();
		}
		quads.Clear();
	}

	void CreateQuads()
	{
		ClearQuads();

		// Tile (i,j) is centred at (-sx/2+i+0.5, -sy/2+j+0.5) times scale; with sx 3, i=0 gives -1
		// and i=2 gives +1.
		for (int i = 0; i < Mathf.RoundToInt(size.x); i++)
			for (int j = 0; j < Mathf.RoundToInt(size.y); j++)
			{
				Quad quad = GameObject.Instantiate(Global.inst.quadPrefab).GetComponent<Quad>();

				// Parity is true when exactly one index is odd. With no shifts, tile (1,0) has
				// isOdd true and isYOdd false, so it is flipped 180° about the strip up.
				bool isOdd = !(i % 2 == 0) ^ !(j % 2 == 0);
				if (oddShift)
					isOdd = !isOdd;

				bool isYOdd = !(j % 2 == 0);
				if (yOddShift)
					isYOdd = !isYOdd;

				var quadRot = transform.rotation;

				quad.isFlipped = isYOdd ^ isOdd;
				if (quad.isFlipped)
					quadRot = Quaternion.AngleAxis(180, transform.up) * quadRot;

				quad.transform.parent = transform;
				Vector3 quadPos = transform.TransformPoint(new Vector3(-(size.x) / 2 + i + 0.5f, -(size.y) / 2 + j + 0.5f, 0) * Global.inst.scale);

				quad.isAlone = false;
				quad.Init(quadPos, quadRot, isOdd ? 1 : 3, false, true);

				// On flipped tiles the left and right turn indices swap, since a half turn about
				// up mirrors x.
				if (i == 0 && isTurn[3])
					quad.SetTurn(!quad.isFlipped ? 3 : 1, true);
				if (i == Mathf.RoundToInt(size.x) - 1 && isTurn[1])
					quad.SetTurn(!quad.isFlipped ? 1 : 3, true);
				if (j == 0 && isTurn[2])
					quad.SetTurn(2, true);
				if (j == Mathf.RoundToInt(size.y) - 1 && isTurn[0])
					quad.SetTurn(0, true);

				quad.UpdateModels(false);
				quads.Add(quad);
			}
	}

	public void ResetConnections()
	{
		for (int i = 0; i < 4; i++)
		{
			connectorKind[i] = -1;
			connections[i] = null;
		}
	}

	public Vector3 GetEdgePoint(AxisID axisID)
	{
		Vector3 axis = Global.IdToAxis(axisID);
		Vector3 lp = axis * SizeByAxis(axis) * 0.5f;   // connector is vector from pos 0 to point
		Vector3 wp = transform.TransformPoint(lp);
		Debug.DrawLine(wp, wp + Vector3.up * 0.1f, Color.green, 1);
		return wp;
	}

	public void CheckStripConnection(Strip other)
	{
		for (int j = 0; j < 4; j++)
		{
			if (connections[j] != null)
				continue;

			for (int i = 0; i < 4; i++)
			{
				if (other.connections[i] != null)
					continue;

				Vector3 thisPoint = GetEdgePoint((AxisID)j);

				Vector3 otherPoint = other.GetEdgePoint((AxisID)i);

				// Links both strips at the first edge-midpoint pair within 0.01, so each call adds
				// at most one connection.
				if (Vector3.Distance(thisPoint, otherPoint) < 0.01f)
				{
					connections[j] = other;
					other.connections[i] = this;
					return;
				}
			}
		}
	}

	void OnDragBegin(DragHandle handle)
	{
		SetDragMode(true);
	}

	void OnDrag(DragHandle handle)
	{
		Vector3 oldSize = size;
		Vector3 axis = handle.axis;
		// Negative handles are folded onto the positive axis, and flip restores the direction when
		// the position is moved.
		float flip = 1;
		if (axis.x < 0 || axis.y < 0 || axis.z < 0)
		{
			flip = -flip;
			axis = -axis;
		}

		int oldAxisSize = IntSizeByAxis(axis);

		int newAxisSize = Mathf.FloorToInt(handle.Val);
		int deltaSize = newAxisSize - oldAxisSize;

		// Only the dragged dimension changes, to floor(Val). Moving the position by half the
		// change keeps the opposite edge fixed; width 3 to 5 on the right moves it +1.
		Vector3 newSize = size - Vector3.Scale(size, axis) + (axis * Mathf.Floor(handle.Val));
		Vector3 deltaVector = newSize - oldSize;

		// The pattern shifts only when the negative side gains or loses an odd number of tiles.
		if (flip < 0 && deltaSize % 2 != 0)
		{
			// An odd change on the negative side shifts every surviving tile's index by an odd
			// count, so the parity flags flip to keep their appearance.
			if (Mathf.RoundToInt(newAxisSize) % 2 == 0)
			{
				oddShift = !oddShift;

				if (Mathf.Abs(handle.axis.y) > 0.5f)
					yOddShift = !yOddShift;
			}
			else
			{
				oddShift = !oddShift;

				if (Mathf.Abs(handle.axis.y) > 0.5f)
					yOddShift = !yOddShift;
			}
		}

		transform.position += transform.TransformDirection(deltaVector) * 0.5f * flip;

		SetSize(newSize.x, newSize.y);
		UpdateModel();
	}

	void OnDragEnd(DragHandle handle)
	{
		// A strip dragged down to zero width or height is removed.
		if (size.x < 0.1f || size.y < 0.1f)
		{
			Destroy();
			return;
		}

		SetDragMode(false);
		UpdateDragHandles();
		Global.inst.OnStructureChanged();
		Global.inst.OnChanged();
	}

	void OnRotDragBegin(DragHandle handle)
	{
		handle.maxVal = 10;

		ghostStrip = GameObject.Instantiate(Global.inst.stripPrefab).GetComponent<Strip>();

		Vector3 rotHandleAxis = handle.GetWorldAxis();

		// Ghost frame: its x is perpendicular to the handle axis and the strip forward, its y is
		// the strip up, and its z completes a left-handed basis for LookRotation.
		Vector3 ghostXAxis = Vector3.Cross(rotHandleAxis, transform.forward);
		Vector3 ghostYAxis = transform.up;
		Vector3 ghostZAxis = Vector3.Cross(ghostXAxis, rotHandleAxis);  // right order initializer

		float x = 0, y = 0;

		float otherSideSize = 0;

		// A handle on a top or bottom edge copies the width and grows the height from 0. Otherwise
		// it copies the height and grows the width.
		if (Mathf.Abs(handle.transform.localPosition.y) > Mathf.Abs(handle.transform.localPosition.x))
		{
			x = size.x;
			otherSideSize = size.y;
			rotDragX = false;
		}
		else
		{
			y = size.y;
			otherSideSize = size.x;
			rotDragX = true;
		}

		// Local offsets below -0.2 pick out the bottom and left handles.
		if (handle.transform.localPosition.y < -0.2f)
		{
			Debug.Log("Rule - keep shift due same aligment (negative handle Y), but inverse Yshift");
			ghostYAxis = -ghostYAxis;
			ghostZAxis = -ghostZAxis;
			ghostStrip.oddShift = oddShift;
			ghostStrip.yOddShift = !yOddShift;
		}
		else if (handle.transform.localPosition.x < -0.2f)
		{
			Debug.Log("Rule - keep Yshift due same aligment (negative handle X), but inverse YShift");
			ghostZAxis = -ghostZAxis;
			ghostStrip.oddShift = oddShift;
			ghostStrip.yOddShift = !yOddShift;
		}
		else if (Mathf.RoundToInt(otherSideSize) % 2 == 0)
		{
			Debug.Log("Rule - add shift due %2 other side, other side is " + otherSideSize);
			ghostStrip.oddShift = !oddShift;

			if (Mathf.Abs(handle.transform.localPosition.y) > Mathf.Abs(handle.transform.localPosition.x))
			{
				ghostStrip.yOddShift = !yOddShift;
			}

			else
			{
				ghostStrip.yOddShift = yOddShift;
			}
		}
		else
		{
			Debug.Log("Rule - keep shift due normal other side");
			ghostStrip.oddShift = oddShift;
			ghostStrip.yOddShift = yOddShift;
		}

		// The ghost starts at the handle with zero extent along its growth direction.
		ghostStrip.Init(handle.GetWorldPos(), Quaternion.LookRotation(ghostZAxis, ghostYAxis), x, y, true);
		Debug.DrawLine(handle.Pos, handle.Pos + rotHandleAxis * 1000, Color.gray, 3);
		Debug.DrawLine(handle.Pos, handle.Pos + ghostYAxis * 1000, Color.green, 3);
		Debug.DrawLine(handle.Pos, handle.Pos + ghostZAxis * 1000, Color.blue, 3);

		ghostStrip.SetDragMode(true);
	}

	void OnRotDrag(DragHandle handle)
	{
		float val = handle.Val;


		// Centring halfway along the handle axis keeps the ghost's near edge on the handle.
		ghostStrip.transform.position = handle.GetWorldPos() + handle.GetWorldAxis() * val * 0.5f;

		if (rotDragX)
		{
			ghostStrip.SetSize(val, ghostStrip.size.y);

			// Once the ghost connects at index 0, the handle is capped so the ghost cannot grow
			// past the joint.
			if (val > 0.1f && ghostStrip.connections[0] != null)
			{
				handle.maxVal = handle.Val;
				Debug.Log("maxVal " + handle.Val);
			}
		}
		else
		{
			ghostStrip.SetSize(ghostStrip.size.x, val);

			if (val > 0.1f && ghostStrip.connections[2] != null)
			{
				handle.maxVal = handle.Val;
				Debug.Log("maxVal " + handle.Val);

			}
		}
	}

	void OnRotDragEnd(DragHandle handle)
	{
		ghostStrip.SetDragMode(false);

		// A release below 0.1 discards the ghost; otherwise it stays as a new strip with rebuilt
		// quads.
		if (handle.Val < 0.1f)
			ghostStrip.Destroy();

		UpdateDragHandles();
		Global.inst.OnStructureChanged();
		Global.inst.OnChanged();
	}

	public void SetMaterial(Material material)
	{
		model.GetComponent<Renderer>().sharedMaterial = material;
		// Reading material gives a per-renderer instance, so texture scale changes affect only
		// this strip.
		mat = model.GetComponent<Renderer>().material;
	}

	void Update()
	{
	}
}
