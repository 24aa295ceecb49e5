/*
 * Runs a pooled joint where module edges meet. The joint keeps a ring of up to four axis
 * directions and up to four attached quads. ResolveConnector rebuilds the axes from the owners'
 * quads, or from a central module's frame, and marks each axis with T, R or S values.
 * SyncModuleConnectors and ResolveConnectorLinks copy those values between each module's left and
 * right connectors until a full pass changes nothing. ResolveModel then picks the joint kind,
 * requests the matching model, turns it through UpdateRot and adds statel parts; caps and legs are
 * requested and released by UpdateCap and UpdateLeg. When the last owner leaves, the joint
 * releases every child model and returns itself to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class Connector : Model
{
	/// <summary>
	/// Pairs a quad with its two in-plane directions as seen from this connector. Each direction is
	/// flipped so that it points toward the quad's centre, and the two may be swapped so that X
	/// sits on the axes[0] side.
	/// </summary>
	public struct QuadMember
	{
		public Quad quad;
		public Vector3 axisX;
		public Vector3 axisY;
	}

	/// <summary>
	/// Center connectors get conKind C in ResolveModel. CanSwitch refuses them, UpdateRot returns
	/// at once, UpdateLeg gives them no leg, and UpdateCap picks the CC cap kinds for them.
	/// </summary>
	public bool isCenter;
	public bool isRight; // else is left
	public bool isCenter5;
	/// <summary>
	/// Read by UpdateRot to choose the joint's rotation. When it is null, inactive or not among the
	/// owners, UpdateRot first calls UpdateModels on an owner module and then reads this field
	/// again.
	/// </summary>
	public Module parentModule;

	public bool isLocked;

	/// <summary>
	/// A ring of axis directions in which i and i + 2 lie on one line (see CounterAxisInd) and i ±
	/// 1 are neighbours. Entries 0 and 1 are set by the first quad or by a central owner; entries 2
	/// and 3 may stay null. SetTRS takes T, R, S in that order, as the calls and their log messages
	/// show. A value of 1 pins that mode, -1 rules it out and 0 leaves it open. 2 is written by
	/// Switch and by ResolveModel's turn pass, and Switch resets every 2 to 0 at its end.
	/// </summary>
	public ConAxis[] axes;
	/// <summary>
	/// Slot index is the quadrant relative to axes[0] and axes[1]: 0 on the side of both, 1 along
	/// axes[0] but against axes[1], 2 against both, 3 against axes[0] and along axes[1].
	/// </summary>
	QuadMember[] quads;

	/// <summary>
	/// Set by ResolveModel to T, R, S or C. UpdateRot uses it to pick a rotation table, and
	/// UpdateLeg adds a yaw for R. For S, CanAcceptQuad skips its rotation-compatibility checks.
	/// </summary>
	public ModelKind conKind;

	/// <summary>
	/// These flags pick whether each statel model is real or a ghost (ResolveModel sets isGhost to
	/// the negated flag). isStatel1 and isStatel2 also force a cap in UpdateCap. ResolveModel
	/// clears the B flags when their probes find no E1 model.
	/// </summary>
	public bool isStatel1;
	public bool isStatel2; // center only
	public bool isStatelB1;
	public bool isStatelB2;

	/// <summary>
	/// Each of these child models is requested with this gameObject as owner and is released
	/// through RemoveOwner(gameObject).
	/// </summary>
	public Model conModel;
	public Model capModel;
	public Model legModel;

	public StatelC statel1;
	public StatelC statel2;
	public Statel statelB1;
	public Statel statelB2;

	public SphereCollider col;
	HighlightingSystem.Highlighter hl;

	/// <summary>
	/// Prepares a pooled instance: fresh four-slot axis and quad arrays, conKind defaulting to T, a
	/// sphere collider of radius 0.05, a highlighter, and the layer named Connector.
	/// </summary>
	public override void Init(ModelKind _kind, int _size)
	{
		owners = new List<GameObject>();
		kind = _kind;
		size = _size;

		gameObject.name = kind.ToString();

		axes = new ConAxis[4];
		quads = new QuadMember[4];
		conKind = ModelKind.T;

		col = gameObject.AddComponent<SphereCollider>();
		col.radius = 0.05f;

		hl = gameObject.AddComponent<HighlightingSystem.Highlighter>();

		gameObject.layer = LayerMask.NameToLayer("Connector");
	}

	/// <summary>
	/// Draws nothing itself; everything visible comes from the child models it owns.
	/// </summary>
	public override void UpdateMesh()
	{
	}

	/// <summary>
	/// A connector lives as long as any module owns it. When the last owner leaves, the flags are
	/// reset and each child model is released with this gameObject as owner before the fields are
	/// cleared. Clearing them stops a reused pooled instance from carrying old parts.
	/// </summary>
	public override void RemoveOwner(GameObject owner)
	{
		owners.Remove(owner);
		if (owners.Count == 0)
		{
			m_forceCap = false;
			isStatel1 = false;
			isStatel2 = false;
			isStatelB1 = false;
			isStatelB2 = false;

			if (conModel != null)
				conModel.RemoveOwner(gameObject);
			conModel = null;

			if (capModel != null)
				capModel.RemoveOwner(gameObject);
			capModel = null;

			if (legModel != null)
				legModel.RemoveOwner(gameObject);
			legModel = null;

			if (statel1 != null)
				statel1.RemoveOwner(gameObject);
			statel1 = null;
			if (statel2 != null)
				statel2.RemoveOwner(gameObject);
			statel2 = null;
			if (statelB1 != null)
				statelB1.RemoveOwner(gameObject);
			statelB1 = null;
			if (statelB2 != null)
				statelB2.RemoveOwner(gameObject);
			statelB2 = null;

			// Runs only after every child has been released, so the pooled instance holds no child
			// references.
			ModelsPool.inst.ReturnToPool(this);
		}
	}

	/// <summary>
	/// Only conModel and capModel follow the new rotation; the leg and the statels keep the
	/// rotations they were requested with.
	/// </summary>
	public override void SetRotation(Quaternion rot)
	{
		base.SetRotation(rot);

		if (conModel != null)
			conModel.SetRotation(rot);
		if (capModel != null)
			capModel.SetRotation(rot);
	}

	/// <summary>
	/// In draft mode the highlight colour is black, otherwise white; both the on and off fades take
	/// 0.1.
	/// </summary>
	public void SetHighlight(bool isOn)
	{
		if (isOn)
		{
			hl.ConstantParams(Global.inst.IsDraftMode ? Color.black : Color.white);
			hl.ConstantOn(0.1f);
		}
		else
		{
			hl.ConstantOff(0.1f);
		}
	}

	public int CanSwitch(Connector first)
	{
		if (isCenter)
			return -1;

		// When a first connector is given, the only test is for a shared owner; the axis values
		// are not looked at.
		if (first != null)
		{
			foreach (var owner1 in owners)
				foreach (var owner2 in first.owners)
				{
					if (owner1 == owner2)
						return 1;
				}

			return -1;
		}

		bool isOkAxes0 = axes[0].R == 0 || axes[0].T == 0;
		bool isOkAxes1 = axes[1].R == 0 || axes[1].T == 0;

		bool ownerOnLine02 = false;
		bool ownerOnLine13 = false;

		// A line also needs an owner module lying along it: the owner's right vector is on the
		// axis line and its centre is on the axis's side. For example, with axes[2] = -x, an owner
		// centred toward -x whose right is ±x sets ownerOnLine02.
		for (int i = 0; i < 4; i++)
		{
			var ca = axes[i];
			if (ca == null)
				continue;

			if (isOkAxes0 && (i == 0 || i == 2) || isOkAxes1 && (i == 1 || i == 3))
			{
				foreach (var owner in owners)
				{
					var dir = owner.transform.position - transform.position;
					// The break only ends the owner loop; the outer loop still goes on to the
					// remaining axes.
					if (SameLine(ca.axis, owner.transform.right) && SameSide(ca.axis, dir))
					{
						if (i == 0 || i == 2)
						{
							ownerOnLine02 = true;
							break;
						}
						else
						{
							ownerOnLine13 = true;
							break;
						}
					}
				}
			}
		}

		// A line stays switchable only if it passed both the value test and the owner test.
		isOkAxes0 = isOkAxes0 && ownerOnLine02;
		isOkAxes1 = isOkAxes1 && ownerOnLine13;

		if (isOkAxes0 && !isOkAxes1)
			return 2;
		else if (!isOkAxes0 && isOkAxes1)
			return 3;
		else if (isOkAxes0 && isOkAxes1)
			return 0;
		else
			return -1;
	}

	// switches, if first null, then switch to first side
	public void Switch(Connector first)
	{
		bool switchLine02 = false;
		bool switchLine13 = false;

		if (first != null)
		{
			var dir = first.transform.position - transform.position;
			dir.Normalize();

			// Only the first axis lying on the line to first counts. If none lies on it, neither
			// flag is set and no turns change, though the link and model passes below still run.
			for (int i = 0; i < 4; i++)
				if (axes[i] != null && SameLine(axes[i].axis, dir))
				{
					if (i == 0 || i == 2)
						switchLine02 = true;
					else
						switchLine13 = true;
					break;
				}
		}
		else
		{
			var switchCode = CanSwitch(null);
			if (switchCode == 2 || switchCode == 0)
				switchLine02 = true;
			else if (switchCode == 3)
				switchLine13 = true;
		}

		// For every owner lying along an axis of the chosen line, IsTurn is toggled and the new
		// state is written onto that axis as a temporary 2: T = 2 when no longer turned, R = 2
		// when turned.
		for (int i = 0; i < 4; i++)
		{
			var ca = axes[i];
			if (ca == null)
				continue;
			if (switchLine02 && (i == 0 || i == 2) || switchLine13 && (i == 1 || i == 3))
			{
				foreach (var owner in owners)
				{
					var dir = owner.transform.position - transform.position;
					if (SameLine(ca.axis, owner.transform.right) && SameSide(ca.axis, dir))
					{
						// An owner matched on both axes of one line is toggled once per match.
						var module = owner.GetComponent<Module>();
						module.IsTurn = !module.IsTurn;
						if (!module.IsTurn)
						{
							ca.T = 2;
							ca.R = 0;
						}
						else
						{
							ca.R = 2;
							ca.T = 0;
						}
					}
				}
			}
		}

		// The temporary 2 values must survive ResolveConnectorLinks and ResolveModel, which copy
		// them across modules and to opposite axes. They are cleared only after every pooled
		// connector has been resolved, so later passes treat those axes as open again.
		ResolveConnectorLinks();
		var cons = ModelsPool.inst.GetModels(ModelKind.Connector);
		foreach (var m in cons)
		{
			var c = m as Connector;
			c.ResolveModel();
			for (int i = 0; i < 4; i++)
			{
				if (c.axes[i] != null && c.axes[i].T == 2)
					c.axes[i].T = 0;
				if (c.axes[i] != null && c.axes[i].R == 2)
					c.axes[i].R = 0;
			}
		}

		// Both the structure-changed and the changed notifications are raised after every
		// connector's model is rebuilt.
		Global.inst.OnStructureChanged();
		Global.inst.OnChanged();
	}


	/// <summary>
	/// Cleared when the last owner leaves. Setting ForceCap to a new value rebuilds the cap at
	/// once; setting the same value does nothing.
	/// </summary>
	bool m_forceCap = false;
	public bool ForceCap
	{
		get
		{
			return m_forceCap;
		}
		set
		{
			if (m_forceCap != value)
			{
				m_forceCap = value;
				UpdateCap();
			}
		}
	}

	/// <summary>
	/// A cap is wanted unless isRemove is set. It is wanted when forced, when either statel1 flag
	/// is on, or when any present owner's style texture kind is not off. The lens variants are used
	/// when any owner's texture kind is an in/out kind, with CC kinds for center connectors and
	/// CTRS kinds otherwise.
	/// </summary>
	public void UpdateCap(bool isRemove = false)
	{
		// owners must not be empty: the last owner's module gives the body orientation and the
		// cap's name.
		var module = owners[owners.Count - 1].GetComponent<Module>();
		bool is_cap = !isRemove && (m_forceCap || isStatel1 || isStatel2);
		if (!is_cap && !isRemove)
		{
			foreach (var owner in owners)
			{
				var module2 = owner.GetComponent<Module>();
				// Owners whose module is not present do not count toward the texture test.
				if (!module2.IsPresent)
					continue;
				if (Global.inst.GetTexKind(owner.GetComponent<Module>().style.texKind) != TexKinds.off)
				{
					is_cap = true;
					break;
				}
			}
		}

		if (!is_cap)
		{
			if (capModel != null)
			{
				capModel.RemoveOwner(gameObject);
				capModel = null;
			}
		}
		else
		{
			// Unlike the cap test, this scan includes owners whose module is not present.
			bool isTexMode = false;
			foreach (var owner in owners)
			{
				if (Global.inst.IsInOutKind(Global.inst.GetTexKind(owner.GetComponent<Module>().style.texKind)))
				{
					isTexMode = true;
					break;
				}
			}
			ModelKind nextKind = (isTexMode ? (isCenter ? ModelKind.CC_Lens : ModelKind.CTRS_Lens) : (isCenter ? ModelKind.CC : ModelKind.CTRS));

			// A cap of the wrong kind is released first; RequestModel then hands back the cap
			// already at this spot, turned to rot, or makes a new one.
			if (capModel != null && capModel.kind != nextKind)
			{
				capModel.RemoveOwner(gameObject);
				capModel = null;
			}

			Quaternion rot = transform.rotation;
			// capSide is true when the connector's forward points the same way as the module
			// body's forward. CC_Lens flips when capSide differs from module.isOut, CTRS_Lens when
			// it matches, and other kinds never flip.
			bool capSide = SameSide(transform.forward, module.GetBody.transform.forward);
			bool isFlip = false;
			if (nextKind == ModelKind.CC_Lens && capSide != module.isOut)
				isFlip = true;
			if (nextKind == ModelKind.CTRS_Lens && capSide == module.isOut)
				isFlip = true;

			// The flipped rotation looks along -forward with -right as up, turning the cap half
			// over.
			if (isFlip)
			{
				rot = Quaternion.LookRotation(-transform.forward, -transform.right);
			}

			capModel = ModelsPool.inst.RequestModel(nextKind, 0, transform.position, rot, gameObject);
			capModel.name = "Cap_" + module.name + "_flip_" + isFlip;
		}
	}

	/// <summary>
	/// A leg is added only for non-center connectors whose height above Global bounds' minimum y is
	/// below legMaxDist. With bounds min y 0 and legMaxDist 0.1, a connector at y 0.05 gets a leg
	/// and one at y 0.2 does not.
	/// </summary>
	public void UpdateLeg(bool isRemove = false)
	{
		bool is_leg = !isRemove && !isCenter && (transform.position.y - Global.inst.bounds.min.y) < Global.inst.legMaxDist;
		if (!is_leg)
		{
			if (legModel != null)
			{
				legModel.RemoveOwner(gameObject);
				legModel = null;
			}
		}
		else
		{
			// The leg's yaw comes from the connector's forward flattened onto the horizontal
			// plane, keeping world up as up.
			Vector3 dir = transform.forward;
			dir.y = 0;
			dir.Normalize();
			Quaternion q = Quaternion.LookRotation(dir, Vector3.up);
			// When up or right points almost straight down (y < -0.99), the rotation uses the
			// unflattened -forward instead.
			bool negUp = transform.up.y < -0.99f;
			bool negRight = transform.right.y < -0.99f;
			if (negUp || negRight)
			{
				q = Quaternion.LookRotation((-transform.forward), Vector3.up);
			}

			// R connectors get an extra yaw of +22.5° when up points down and -22.5° otherwise.
			if (conKind == ModelKind.R)
			{
				q = Quaternion.AngleAxis(negUp ? 22.5f : -22.5f, Vector3.up) * q;
			}

			legModel = ModelsPool.inst.RequestModel(ModelKind.CF, 0, transform.position, q, gameObject);
			legModel.name = "CF_negUp_" + negUp + "_negRight_" + negRight;
		}
	}

	/// <summary>
	/// Aligned, SameLine, SameSide, Perpendicular and NegDot are plain dot-product tests; the angle
	/// readings hold for unit vectors. Aligned needs a dot above 0.99, which is within about 8.1°
	/// in the same direction.
	/// </summary>
	public static bool Aligned(Vector3 a, Vector3 b)
	{
		return Vector3.Dot(a, b) > 0.99f;
	}
	/// <summary>
	/// Like Aligned, but either direction passes: a dot of -0.995 is on the same line.
	/// </summary>
	public static bool SameLine(Vector3 a, Vector3 b)
	{
		return Mathf.Abs(Vector3.Dot(a, b)) > 0.99f;
	}

	/// <summary>
	/// Strictly positive: perpendicular vectors (dot 0) are not on the same side.
	/// </summary>
	public static bool SameSide(Vector3 a, Vector3 b)
	{
		return Vector3.Dot(a, b) > 0.0001f;
	}

	/// <summary>
	/// Its tolerance is much tighter than SameLine's.
	/// </summary>
	public static bool Perpendicular(Vector3 a, Vector3 b)
	{
		return Mathf.Abs(Vector3.Dot(a, b)) < 0.0001f;
	}

	/// <summary>
	/// Uses a tolerance of -0.001, so a nearly perpendicular pair with dot -0.0005 does not count
	/// as negative.
	/// </summary>
	public static bool NegDot(Vector3 a, Vector3 b)
	{
		return Vector3.Dot(a, b) < -0.001f;
	}

	/// <summary>
	/// Gives the opposite axis on the same line: 0↔2 and 1↔3.
	/// </summary>
	public int CounterAxisInd(int ind)
	{
		return ind < 2 ? ind + 2 : ind - 2;
	}

	/// <summary>
	/// Tests whether a quad could be attached without changing any state. It returns true at once
	/// if the quad is already held. Otherwise the slot is chosen from the side of axes[0] and
	/// axes[1] on which the quad's centre lies, and that slot must be free. The quad's axes must
	/// line up with the connector's axes, and, except for S joints, must agree with any pinned
	/// turn. axes[0] and axes[1] must already be set.
	/// </summary>
	public bool CanAcceptQuad(Quad quad)
	{
		foreach (var qm in quads)
		{
			if (qm.quad == quad)
				return true;
		}


		// Both in-plane axes are flipped to point toward the quad's centre. For example, a centre
		// toward +x+y with right = -x gives X = +x.
		Vector3 quadAxisZ = (quad.transform.position - transform.position).normalized;
		Vector3 quadAxisX = quad.transform.right;
		if (Vector3.Dot(quadAxisZ, quadAxisX) < 0)
			quadAxisX = -quadAxisX;
		Vector3 quadAxisY = quad.transform.up;
		if (Vector3.Dot(quadAxisZ, quadAxisY) < 0)
			quadAxisY = -quadAxisY;

		int index = -1;

		// Slot 0: the centre is along both axes[0] and axes[1].
		if (SameSide(axes[0].axis, quadAxisZ) && SameSide(axes[1].axis, quadAxisZ))
		{
			index = 0;
			if (quads[0].quad != null)
			{
				Debug.Log("can't accept, DoubleQuad at 1");
				return false;
			}

			// Swapping makes X the direction on the axes[0] side, so a quad lying with up toward
			// axes[0] is still compared correctly.
			if (!SameSide(axes[0].axis, quadAxisX))
			{
				var temp = quadAxisX;
				quadAxisX = quadAxisY;
				quadAxisY = temp;
			}

			if (!Aligned(axes[0].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 1, Not aligned on X, qAxisX" + quadAxisX + ", axes[0] " + axes[0].axis);
				return false;
			}

			if (!Aligned(axes[1].axis, quadAxisY))
			{
				Debug.Log("can't accept quad 1, Not aligned on Y");
				return false;
			}
		}
		else if (SameSide(axes[0].axis, quadAxisZ) && !SameSide(axes[1].axis, quadAxisZ))
		{
			// In slot 1, Y must match axes[3] when present. Y must also not point against axes[0],
			// and axes[2] must not point against Y.
			index = 1;
			if (quads[1].quad != null)
			{
				Debug.Log("can't accept, DoubleQuad at 1");
				return false;
			}

			if (!SameSide(axes[0].axis, quadAxisX))
			{
				var temp = quadAxisX;
				quadAxisX = quadAxisY;
				quadAxisY = temp;
			}

			if (!Aligned(axes[0].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 1, Not aligned on X, qAxisX" + quadAxisX + ", axes[0] " + axes[0].axis);
				return false;
			}

			if (axes[3] != null && !Aligned(axes[3].axis, quadAxisY))
			{
				Debug.Log("can't accept quad 1, Not aligned on Y");
				return false;
			}

			if (NegDot(quadAxisY, axes[0].axis))
			{
				Debug.Log("can't accept quad 1, wrong S Dot Y to 0");
				return false;
			}

			if (axes[2] != null && NegDot(axes[2].axis, quadAxisY))
			{
				Debug.Log("can't accept quad 1, wrong S Dot 2 to Y");
				return false;
			}
		}
		else if (!SameSide(axes[0].axis, quadAxisZ) && !SameSide(axes[1].axis, quadAxisZ))
		{
			// In slots 2 and 3, X is swapped to lie on the -axes[0] side, the side of axes[2].
			index = 2;
			if (quads[2].quad != null)
			{
				Debug.Log("can't accept, DoubleQuad at 2");
				return false;
			}

			if (!SameSide(-axes[0].axis, quadAxisX))
			{
				var temp = quadAxisX;
				quadAxisX = quadAxisY;
				quadAxisY = temp;
			}

			if (axes[2] != null && !Aligned(axes[2].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 2, Not aligned on X");
				return false;
			}

			if (axes[3] != null && !Aligned(axes[3].axis, quadAxisY))
			{
				Debug.Log("can't accept quad 2, Not aligned on Y");
				return false;
			}

			if (NegDot(axes[1].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 2, wrong S Dot 1 to X");
				return false;
			}

			if (NegDot(quadAxisY, axes[0].axis))
			{
				Debug.Log("can't accept quad 2, wrong S Dot Y to 0");
				return false;
			}
		}
		else if (!SameSide(axes[0].axis, quadAxisZ) && SameSide(axes[1].axis, quadAxisZ))
		{
			// Slot 3 mirrors slot 1 with the roles of the two lines swapped.
			index = 3;
			if (quads[3].quad != null)
			{
				Debug.Log("can't accept, DoubleQuad at 3");
				return false;
			}

			if (!SameSide(-axes[0].axis, quadAxisX))
			{
				var temp = quadAxisX;
				quadAxisX = quadAxisY;
				quadAxisY = temp;
			}

			if (axes[2] != null && !Aligned(axes[2].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 3, Not aligned on X");
				return false;
			}

			if (!Aligned(axes[1].axis, quadAxisY))
			{
				Debug.Log("can't accept quad 3, Not aligned on Y");
				return false;
			}

			if (NegDot(axes[1].axis, quadAxisX))
			{
				Debug.Log("can't accept quad 3, wrong S Dot 1 to X");
				return false;
			}

			if (axes[3] != null && NegDot(quadAxisX, axes[3].axis))
			{
				Debug.Log("can't accept quad 3, wrong S Dot X to 3");
				return false;
			}
		}

		// For non-S joints, a pinned T or R (value 1) on axes[0] constrains slots 1 and 2. R = 1
		// needs the quad's Y off the axes[1] line, and T = 1 needs it on. For example, axes[0].R =
		// 1 with quad Y equal to axes[1] gives axisTurned false against isTurned true, so the quad
		// is rejected.
		if (conKind != ModelKind.S)
		{
			if (index == 1 || index == 2)
			{
				if (axes[0].T == 1 || axes[0].R == 1)
				{
					bool isTurned = (axes[0].R == 1);
					bool axisTurned = !SameLine(quadAxisY, axes[1].axis);
					if (axisTurned != isTurned)
					{
						Debug.Log("can't accept quad " + index + ", Incompatible rotation on X, qAxisY " + quadAxisY + ", axex[1] " + axes[1].axis);
						return false;
					}
				}
			}

			// Same rule for slots 2 and 3, with axes[1]'s value and the quad's X against axes[0].
			if (index == 3 || index == 2)
			{
				if (axes[1].T == 1 || axes[1].R == 1)
				{
					bool isTurned = (axes[1].R == 1);
					bool axisTurned = !SameLine(quadAxisX, axes[0].axis);
					if (axisTurned != isTurned)
					{
						Debug.Log("can't accept quad " + index + ", Incompatible rotation on Y");
						return false;
					}
				}
			}
			
		}


		return true;
	}

	/// <summary>
	/// Stores a quad in the slot matching its axes. The first quad defines axes[0] and axes[1], and
	/// later quads fill axes[2] or axes[3] when those are still null. A quad already held returns
	/// true; a slot already taken returns false and keeps the old quad.
	/// </summary>
	public bool TryAddQuad(Quad quad)
	{
		for (int i = 0; i < 4; i++)
		{
			if (quads[i].quad == quad)
				return true;
		}

		// The axes point toward the quad's centre, as in CanAcceptQuad.
		Vector3 quadAxisZ = (quad.transform.position - transform.position).normalized;
		Vector3 quadAxisX = quad.transform.right;
		if (Vector3.Dot(quadAxisZ, quadAxisX) < 0)
			quadAxisX = -quadAxisX;
		Vector3 quadAxisY = quad.transform.up;
		if (Vector3.Dot(quadAxisZ, quadAxisY) < 0)
			quadAxisY = -quadAxisY;

		if (axes[0] != null)
		{
			// axes[1] is set together with axes[0], so reading it here is safe. If X or Y is
			// nearly perpendicular (|dot| < 0.01) to its connector axis, the two are swapped. For
			// example, axes[0] = +x with quad X = +z and Y = +x gives sAx = 0, so they swap.
			float sAx = Mathf.Abs(Vector3.Dot(quadAxisX, axes[0].axis));
			float sAy = Mathf.Abs(Vector3.Dot(quadAxisY, axes[1].axis));
			if (sAx < 0.01f || sAy < 0.01f)
			{
				var temp = quadAxisX;
				quadAxisX = quadAxisY;
				quadAxisY = temp;
			}
		}

		// The first quad is stored in slot 0 and its X and Y become the reference axes.
		if (axes[0] == null)
		{
			quads[0].quad = quad;
			quads[0].axisX = quadAxisX;
			quads[0].axisY = quadAxisY;

			axes[0] = new ConAxis(quads[0].axisX);
			axes[1] = new ConAxis(quads[0].axisY);
		}
		else if (SameSide(axes[0].axis, quadAxisX) && SameSide(axes[1].axis, quadAxisY))
		{
			// Classification here uses the signs of the quad's own X and Y against axes[0] and
			// axes[1], not the centre direction used in CanAcceptQuad.
			if (quads[0].quad != null)
			{
				Debug.LogError("DoubleQuad! 0 " + quad.name);
				return false;
			}
			quads[0].quad = quad;
			quads[0].axisX = quadAxisX;
			quads[0].axisY = quadAxisY;
		}
		else if (SameSide(axes[0].axis, quadAxisX) && !SameSide(axes[1].axis, quadAxisY))
		{
			if (quads[1].quad != null)
			{
				Debug.LogError("DoubleQuad! 1 " + quad.name);
				return false;
			}
			quads[1].quad = quad;
			quads[1].axisX = quadAxisX;
			quads[1].axisY = quadAxisY;
			// A slot 1 quad's Y points against axes[1], so it can supply axes[3].
			if (axes[3] == null)
				axes[3] = new ConAxis(quads[1].axisY);
		}
		else if (!SameSide(axes[0].axis, quadAxisX) && !SameSide(axes[1].axis, quadAxisY))
		{
			if (quads[2].quad != null)
			{
				Debug.Log("DoubleQuad! 2 " + quad.name);
				return false;
			}
			quads[2].quad = quad;
			quads[2].axisX = quadAxisX;
			quads[2].axisY = quadAxisY;
			// A slot 2 quad points against both reference axes and can supply both axes[2] and
			// axes[3].
			if (axes[2] == null)
				axes[2] = new ConAxis(quads[2].axisX);
			if (axes[3] == null)
				axes[3] = new ConAxis(quads[2].axisY);
		}
		else if (!SameSide(axes[0].axis, quadAxisX) && SameSide(axes[1].axis, quadAxisY))
		{
			if (quads[3].quad != null)
			{
				Debug.Log("DoubleQuad! 3 " + quad.name);
				return false;
			}
			quads[3].quad = quad;
			quads[3].axisX = quadAxisX;
			quads[3].axisY = quadAxisY;
			// A slot 3 quad's X points against axes[0], so it can supply axes[2].
			if (axes[2] == null)
				axes[2] = new ConAxis(quads[3].axisX);
		}
		return true;
	}

	/// <summary>
	/// Rebuilds axes and quad slots from the current owners, checks that they fit together, and
	/// assigns T/R/S values. It returns false on the first mismatch and leaves the partly filled
	/// state in place. Only quad references are cleared; the stored axisX/axisY values are ignored
	/// wherever the quad is null.
	/// </summary>
	[ContextMenu("ResolveConnector")]
	public bool ResolveConnector()
	{
		for (int i = 0; i < 4; i++)
		{
			axes[i] = null;
		}

		for (int i = 0; i < 4; i++)
		{
			quads[i].quad = null;
		}

		// The first central owner found, if any, sets the axes from its own frame before the quads
		// are added.
		Module central = null;
		foreach (var owner in owners)
		{
			var module = owner.GetComponent<Module>();
			if (module.Kind == (int)ModuleKind.central)
			{
				central = module;
				break;
			}
		}

		// collect axes: as is on center if connector center
		if (central != null)
		{
			Vector3 pos;
			Quaternion rot;
			if (this == central.conRight)
			{
				// Each branch builds the frame with LocalToGlobal at a fixed Euler offset, reads
				// Global.inst.TransHelper for right and up, and derives axes[2] and axes[3] by
				// ±135° turns. Axes 0 and 1 get R = 1 and axes 2 and 3 get S = 1; the handedness
				// step below may overwrite these values.
				Global.inst.LocalToGlobal(central.transform, Vector3.zero, new Vector3(180f, -45f, 0f), out pos, out rot, central.Size);

				axes[0] = new ConAxis(Global.inst.TransHelper.right);
				axes[1] = new ConAxis(Global.inst.TransHelper.up);
				axes[2] = new ConAxis(Quaternion.AngleAxis(135f, axes[1].axis) * axes[0].axis);
				axes[3] = new ConAxis(Quaternion.AngleAxis(-135f, axes[0].axis) * axes[1].axis);

				axes[0].SetTRS(-1, 1, -1);
				axes[1].SetTRS(-1, 1, -1);
				axes[2].SetTRS(-1, -1, 1);
				axes[3].SetTRS(-1, -1, 1);
			}
			else if (this == central.conLeft)
			{
				Global.inst.LocalToGlobal(central.transform, Vector3.zero, new Vector3(180f, 225f, 0f), out pos, out rot, central.Size);

				axes[0] = new ConAxis(Global.inst.TransHelper.right);
				axes[1] = new ConAxis(Global.inst.TransHelper.up);
				axes[2] = new ConAxis(Quaternion.AngleAxis(-135f, axes[1].axis) * axes[0].axis);
				axes[3] = new ConAxis(Quaternion.AngleAxis(135f, axes[0].axis) * axes[1].axis);

				axes[0].SetTRS(-1, 1, -1);
				axes[1].SetTRS(-1, 1, -1);
				axes[2].SetTRS(-1, -1, 1);
				axes[3].SetTRS(-1, -1, 1);
			}
			else if (this == central.conCenter)
			{
				Global.inst.LocalToGlobal(central.transform, Vector3.zero, new Vector3(90f, -45f, 0f), out pos, out rot, central.Size);

				axes[0] = new ConAxis(Global.inst.TransHelper.right);
				axes[1] = new ConAxis(Global.inst.TransHelper.up);
				axes[2] = new ConAxis(Quaternion.AngleAxis(-135f, axes[1].axis) * axes[0].axis);
				axes[3] = new ConAxis(Quaternion.AngleAxis(135f, axes[0].axis) * axes[1].axis);

				axes[0].SetTRS(-1, 1, -1);
				axes[1].SetTRS(-1, 1, -1);
				axes[2].SetTRS(-1, -1, 1);
				axes[3].SetTRS(-1, -1, 1);
			}

		}

		foreach (var owner in owners)
		{
			var module = owner.GetComponent<Module>();
			if (module.Kind == (int)ModuleKind.central)
				continue;

			// Each non-central owner contributes its Parent quad. The first quad that cannot be
			// placed ends the whole rebuild.
			Quad quad = module.Parent;

			if (!TryAddQuad(quad))
			{
				Debug.Log("Can't add quad " + quad.name);
				return false;
			}
		}


		// axes[0] and axes[1] must be set by now, so at least one owner must have produced them.
		// All quads must lie on one side of the plane they span. Offsets within ±0.01 count as
		// in-plane and are ignored; for example, offsets of +0.2 and -0.2 fail.
		Vector3 zNormal = Vector3.Cross(axes[0].axis, axes[1].axis);
		int zSign = 0;
		for (int i = 0; i < 4; i++)
		{
			if (quads[i].quad == null)
				continue;
			float d = Vector3.Dot(quads[i].quad.transform.position - transform.position, zNormal);
			int sign = d > 0.01f ? 1 : (d < -0.01f ? -1 : 0);
			if (zSign != 0)
			{
				if (sign != 0 && zSign != sign)
				{
					Debug.Log("Wrong Z direction of quad " + i + ", curSign " + sign + " , but sign " + zSign);
					return false;
				}
			}
			else
				zSign = sign;
		}

		// Each filled slot's stored axes must match the ring axes they were classified against;
		// null ring axes skip their check.
		if (quads[0].quad != null)
		{
			if (!Aligned(quads[0].axisX, axes[0].axis))
			{
				Debug.Log("Quad 0 X not aligned to axis 0");
				return false;
			}
			if (!Aligned(quads[0].axisY, axes[1].axis))
			{
				Debug.Log("Quad 0 Y not aligned to axis 1");
				return false;
			}
		}

		if (quads[1].quad != null)
		{
			if (!Aligned(quads[1].axisX, axes[0].axis))
			{
				Debug.Log("Quad 1 X not aligned to axis 0");
				return false;
			}
			if (axes[3] != null && !Aligned(quads[1].axisY, axes[3].axis))
			{
				Debug.Log("Quad 1 Y not aligned to axis 3");
				return false;
			}
		}

		if (quads[2].quad != null)
		{
			if (axes[2] != null && !Aligned(quads[2].axisX, axes[2].axis))
			{
				Debug.Log("Quad 2 X not aligned to axis 2");
				return false;
			}
			if (axes[3] != null && !Aligned(quads[2].axisY, axes[3].axis))
			{
				Debug.Log("Quad 2 Y not aligned to axis 3");
				return false;
			}
		}

		if (quads[3].quad != null)
		{
			if (!Aligned(quads[3].axisY, axes[1].axis))
			{
				Debug.Log("Quad 3 Y not aligned to axis 1");
				return false;
			}
			if (axes[2] != null && !Aligned(quads[3].axisX, axes[2].axis))
			{
				Debug.Log("Quad 3 X not aligned to axis 2");
				return false;
			}
		}


		// check if ok with connector direction by checking if axis vectors as right handed
		bool done = false;
		// Checks neighbour pairs (0,1), (1,2), (2,3) and (3,0) and acts on the first pair that is
		// not perpendicular. A positive dot gives both axes of that pair S = 1 and every other
		// axis R = 1; a negative dot fails. For example, a dot of 0.7 between axes[1] and axes[2]
		// makes those two S and axes 0 and 3 R.
		for (int i = 0; i < 4; i++)
		{
			int j = (i < 3 ? i + 1 : 0);
			if (axes[i] != null && axes[j] != null)
			{
				float d = Vector3.Dot(axes[i].axis, axes[j].axis);
				if (Mathf.Abs(d) > 0.01f)
				{
					done = true;
					if (d < 0)
					{
						Debug.Log("Wrong S direction! on " + name + " i = " + i + " i2 = " + j);
						return false;
					}
					axes[i].SetTRS(-1, -1, 1);
					axes[j].SetTRS(-1, -1, 1);
					for (int s = 0; s < 4; s++)
						if (s != i && s != j && axes[s] != null)
							axes[s].SetTRS(-1, 1, -1);
					break;
				}
			}
		}
			
		// if not done (connector is hard, e.g. two parts of one side connected)
		if (!done)
		{
			if (axes[2] != null)
			{
				if (SameLine(axes[2].axis, axes[0].axis))
				{
					axes[0].SetTRS(0, 0, -1);
					axes[1].SetTRS(1, -1, -1);
					axes[2].SetTRS(0, 0, -1);

					if (axes[3] != null)
					{
						if (SameLine(axes[3].axis, axes[1].axis))
						{
							axes[0].SetTRS(1, -1, -1);
							axes[1].SetTRS(1, -1, -1);
							axes[2].SetTRS(1, -1, -1);
							axes[3].SetTRS(1, -1, -1);
						}
						else
						{
							axes[0].SetTRS(-1, 1, -1);
							axes[1].SetTRS(1, -1, -1);
							axes[2].SetTRS(-1, 1, -1);
							axes[3].SetTRS(1, -1, -1);
						}
					}
				}
				else
				{
					// When axes[2] is off axes[0]'s line, axes[1] gets R = 1. A roller quad in
					// slot 0 pins axes 0 and 2 to T, and an axes[3] resets the table to T on 0 and
					// 2 and R on 1 and 3. Slot 0 must hold a quad here.
					axes[0].SetTRS(0, 0, -1);
					axes[1].SetTRS(-1, 1, -1);
					axes[2].SetTRS(0, -1, 0);

					if (quads[0].quad.kind == (int)QuadKind.Roller)
					{
						axes[0].SetTRS(1, -1, -1);
						axes[2].SetTRS(1, -1, -1);
					}

					if (axes[3] != null)
					{
						axes[0].SetTRS(1, -1, -1);
						axes[1].SetTRS(-1, 1, -1);
						axes[2].SetTRS(1, -1, -1);
						axes[3].SetTRS(-1, 1, -1);
					}

				}
			}
			else if (axes[3] != null)
			{
				// Mirrors the axes[2] table with the roles of the two lines swapped.
				if (SameLine(axes[3].axis, axes[1].axis))
				{
					axes[1].SetTRS(0, 0, -1);
					axes[0].SetTRS(1, -1, -1);
					axes[3].SetTRS(0, 0, -1);

					if (axes[2] != null)
					{
						if (SameLine(axes[2].axis, axes[0].axis))
						{
							axes[0].SetTRS(1, -1, -1);
							axes[1].SetTRS(1, -1, -1);
							axes[2].SetTRS(1, -1, -1);
							axes[3].SetTRS(1, -1, -1);
						}
						else
						{
							axes[0].SetTRS(1, -1, -1);
							axes[1].SetTRS(-1, 1, -1);
							axes[2].SetTRS(1, -1, -1);
							axes[3].SetTRS(-1, 1, -1);
						}
					}
				}
				else
				{
					axes[0].SetTRS(-1, 1, -1);
					axes[1].SetTRS(0, 0, -1);
					axes[3].SetTRS(0, -1, 0);

					if (quads[0].quad.kind == (int)QuadKind.Roller)
					{
						axes[1].SetTRS(1, -1, -1);
						axes[3].SetTRS(1, -1, -1);
					}

					if (axes[2] != null)
					{
						axes[0].SetTRS(-1, 1, -1);
						axes[1].SetTRS(1, -1, -1);
						axes[2].SetTRS(-1, 1, -1);
						axes[3].SetTRS(1, -1, -1);
					}
				}
			}
		}

		return true;
	}
	// resolve as the connector could work
	[ContextMenu("ResolveModel")]
	public void ResolveModel()
	{
		// Picks conKind from the axis values and owner turns: C for center connectors, otherwise
		// T, upgraded to R or S. It then requests or reuses the joint model, sets its rotation,
		// and adds or updates the statel parts the new kind allows.
		if (isCenter)
		{
			conKind = ModelKind.C;
		}
		else
		{
			conKind = ModelKind.T;

			// test if center as S, if has as not T, should be T
			for (int i = 0; i < 4; i++)
			{
				// An axis next to a neighbour with T = 1 gets S = -1. For i = 0 with axes[1].T =
				// 1, axes[0].S becomes -1.
				if (axes[i] == null)
					continue;
				if (axes[i].S == -1)
					continue;
				// next and prev are the neighbours of i around the ring 0..3; for i = 0 they are 1
				// and 3, for i = 3 they are 0 and 2.
				int next = i + 1;
				if (next > 3)
					next -= 4;
				int prev = i - 1;
				if (prev < 0)
					prev += 4;
				    
				if (axes[next] != null && axes[next].T == 1)
					axes[i].S = -1;
				if (axes[prev] != null && axes[prev].T == 1)
					axes[i].S = -1;
			}

			// Any central owner makes the joint an S.
			foreach (var owner in owners)
			{
				var module = owner.GetComponent<Module>();
				if (module.Kind == (int)ModuleKind.central)
					conKind = ModelKind.S;
			}

			for (int i = 0; i < 4; i++)
			{
				// test turns
				if (axes[i] != null)
				{
					// For each owner lying along axis i, the axis value and the module's IsTurn
					// are made to agree. S = 1 turns the module and makes an S. R = 1 or 2 turns
					// it and makes an R unless it is already S. T = 1 or 2 leaves the module
					// unturned.
					foreach (var owner in owners)
					{
						var module = owner.GetComponent<Module>();
						Vector3 dir = module.transform.position - transform.position;
						if (SameLine(axes[i].axis, module.transform.right) && SameSide(axes[i].axis, dir))
						{
							if (axes[i].S == 1)
							{
								module.IsTurn = true;

								// switchie
								conKind = ModelKind.S;

							}
							else if (axes[i].R == 1 || axes[i].R == 2)
							{
								module.IsTurn = true;
								if (conKind != ModelKind.S)
									conKind = ModelKind.R;
							}
							else if (axes[i].T == 1 || axes[i].T == 2)
							{
								module.IsTurn = false;
							}
							else
							{
								// The opposite axis on the same line; for i = 3 it is 1.
								int opposite = i + 2;
								if (opposite > 3)
									opposite -= 4;
								// With the axis open, a turned module writes R = 2 here and on the
								// opposite axis when that axis's R or S is 0. An unturned module
								// becomes turned if either axis on the line already holds R = 2.
								if (module.IsTurn)
								{
									axes[i].R = 2;
									if (axes[opposite] != null)
									{
										if (axes[opposite].R == 0 || axes[opposite].S == 0)
											axes[opposite].R = 2;
									}
									if (conKind == ModelKind.T)
										conKind = ModelKind.R;
								}
								else
								{
									if (axes[i].R == 2 || axes[opposite] != null && axes[opposite].R == 2)
									{
										module.IsTurn = true;
									}
								}
							}
						}
					}
						
					// An S = 1 on an axis with no owner along it still makes the joint an S.
					if (axes[i] != null && axes[i].S == 1)
						conKind = ModelKind.S;
				}

			}


			// if turned in 2 sides, it's switchie
			if (conKind != ModelKind.S)
			{
				// When both reference axes carry R at 1 or 2, the joint is an S. Both axes must be
				// set.
				if (axes[0].R == 1 || axes[0].R == 2)
				{
					if (axes[1].R == 1 || axes[1].R == 2)
					{
						conKind = ModelKind.S;
					}
				}
			}
		}

		// The last owner decides below whether a center connector gets the StatelC pair.
		var lastOwnerModule = owners[owners.Count - 1].GetComponent<Module>();

		// A joint model of the wrong kind is released first. The kept or new model is parented to
		// this connector with identity local transform, so it sits exactly on the connector.
		if (conModel != null && conModel.kind != conKind)
		{
			conModel.RemoveOwner(gameObject);
			conModel = null;
		}
		if (conModel == null)
		{
			conModel = ModelsPool.inst.RequestModel(conKind, 0, transform.position, transform.rotation, gameObject);
			conModel.EnableArticle();
		}
		conModel.transform.parent = transform;
		conModel.transform.localScale = Vector3.one;
		conModel.transform.localPosition = Vector3.zero;
		conModel.transform.localRotation = Quaternion.identity;

		// UpdateRot runs after conModel exists, because SetRotation also turns conModel.
		UpdateRot();

		// The StatelC pair appears only on center connectors whose last owner is an l1 or l2
		// module. Both are created with a 45° twist about forward, mirrored in up, and existing
		// ones are kept and only re-ghosted.
		bool isS1 = isCenter && (lastOwnerModule.Kind == (int)ModuleKind.l1 || lastOwnerModule.Kind == (int)ModuleKind.l2);
		if (isS1)
		{
			if (statel1 == null)
			{
				Quaternion q = Quaternion.LookRotation(-transform.right, -transform.up);
				q = Quaternion.AngleAxis(45, transform.forward) * q;
				statel1 = (StatelC)ModelsPool.inst.RequestModel(ModelKind.StatelC, size, transform.position, q, gameObject);
			}
			statel1.isGhost = !isStatel1;
			statel1.ResolveModel();

			if (statel2 == null)
			{
				Quaternion q = Quaternion.LookRotation(-transform.right, transform.up);
				q = Quaternion.AngleAxis(45, transform.forward) * q;
				statel2 = (StatelC)ModelsPool.inst.RequestModel(ModelKind.StatelC, size, transform.position, q, gameObject);
			}
			statel2.isGhost = !isStatel2;
			statel2.ResolveModel();
		}

		// R and S joints get statelB1 only when E1 models are found at both probe points, placed
		// in local space and scaled by GetScale(size). If either is missing, isStatelB1 is cleared
		// and the model released. T and C joints skip this block and leave any existing statelB1
		// as it is.
		bool isB1 = (conKind == ModelKind.R || conKind == ModelKind.S);
		if (isB1)
		{
			bool good = true;
			Vector3 probeD = transform.TransformPoint(new Vector3(0.5f, 0.0f, 0) * Global.inst.GetScale(size));
			var findDModel = ModelsPool.inst.FindModel(ModelKind.E1, probeD);
			if (findDModel == null)
			{
				isStatelB1 = false;
				good = false;
			}
			else
			{
				Vector3 probeB = transform.TransformPoint(new Vector3(-0.3535535f, -0.0f, -0.3535535f) * Global.inst.GetScale(size));
				var findBModel = ModelsPool.inst.FindModel(ModelKind.E1, probeB);
				if (findBModel == null)
				{
					isStatelB1 = false;
					good = false;
				}
				else
				{
					if (statelB1 == null)
					{
						Quaternion q = transform.rotation;
						q = Quaternion.AngleAxis(-22.5f, transform.up) * q;
						statelB1 = (StatelB1)ModelsPool.inst.RequestModel(ModelKind.StatelB1, size, transform.position, q, gameObject);
					}

					((StatelB1)statelB1).isPlace2 = false;
					statelB1.isGhost = !isStatelB1;
					statelB1.ResolveModel();
				}
			}
			if (!good)
			{
				if (statelB1 != null)
				{
					statelB1.RemoveOwner(gameObject);
					statelB1 = null;
				}
			}
		}

		// Only S joints get statelB2, using the same two-probe rule at other points. The model has
		// its own 90° and 22.5° offsets and isPlace2 set to true.
		bool isB2 = (conKind == ModelKind.S);
		if (isB2)
		{
			bool good = true;
			Vector3 probeU = transform.TransformPoint(new Vector3(0, 0.5f, 0) * Global.inst.GetScale(size));
			var findUModel = ModelsPool.inst.FindModel(ModelKind.E1, probeU);
			if (findUModel == null)
			{
				isStatelB2 = false;
				good = false;
			}
			else
			{
				Vector3 probeR = transform.TransformPoint(new Vector3(0, -0.3535535f, -0.3535535f) * Global.inst.GetScale(size));
				var findRModel = ModelsPool.inst.FindModel(ModelKind.E1, probeR);
				if (findRModel == null)
				{
					isStatelB2 = false;
					good = false;
				}
				else
				{
					if (statelB2 == null)
					{
						Quaternion q = transform.rotation;
						q = Quaternion.AngleAxis(90, transform.forward) * q;
						q = Quaternion.AngleAxis(22.5f, transform.right) * q;
						statelB2 = (StatelB1)ModelsPool.inst.RequestModel(ModelKind.StatelB1, size, transform.position, q, gameObject);
					}

					((StatelB1)statelB2).isPlace2 = true;
					statelB2.isGhost = !isStatelB2;
					statelB2.ResolveModel();
				}
			}
			if (!good)
			{
				if (statelB2 != null)
				{
					statelB2.RemoveOwner(gameObject);
					statelB2 = null;
				}
			}
		}

		// Runs last, after the child models have changed, so the highlighter picks up their
		// materials.
		hl.ReinitMaterials();
	}

	/// <summary>
	/// Converts an Euler offset in the parent module's frame to a world rotation and applies it
	/// through SetRotation, so conModel and capModel turn with it.
	/// </summary>
	void SetLocalRot(Transform parent, Vector3 euler)
	{
		Vector3 pos;
		Quaternion rot;
		Global.inst.LocalToGlobal(parent, Vector3.zero, euler, out pos, out rot, 0);
		SetRotation(rot);
	}

	/// <summary>
	/// Turns the connector for its kind. T and R joints look up a fixed Euler offset by parent
	/// module kind, isRight and IsFlipped, and rename the object with the chosen case. S joints
	/// derive the rotation from their axes. Unmatched cases only log.
	/// </summary>
	[ContextMenu("UpdateRot")]
	public void UpdateRot()
	{
		if (isCenter)
			return;

		// An unusable parentModule is refreshed through UpdateModels on the central owner if there
		// is one, otherwise on the first owner; owners must not be empty.
		if (parentModule == null || !parentModule.gameObject.activeInHierarchy || !owners.Contains(parentModule.gameObject))
		{
			Module refreshModule = null;
			foreach (var owner in owners)
			{
				var module = owner.GetComponent<Module>();
				if (module.Kind == (int)ModuleKind.central)
				{
					refreshModule = module;
					break;
				}
			}
			if (refreshModule == null)
				refreshModule = owners[0].GetComponent<Module>();
			
			refreshModule.UpdateModels();
		}

		// If the refresh still left no parent, nothing is rotated.
		if (parentModule == null)
		{
			Debug.Log("Can't find parent module for " + name + ", owner 0 is " + owners[0].name);
			return;
		}

			
		if (conKind == ModelKind.T)
		{
			if (parentModule.Kind == (int)ModuleKind.l1 && isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, -180f, -90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l1 && isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 0f, -180f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			} 
			else if (parentModule.Kind == (int)ModuleKind.l1 && !isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(-180f, 0f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l1 && !isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, -180f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.trs && isRight)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 180f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parent = " + parentModule.name;	
			} 
			else if (parentModule.Kind == (int)ModuleKind.trs && !isRight)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, -180f, 90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parent = " + parentModule.name;	
			}
			else
			{
				Debug.Log("Can't update connector rot on " + name + " conKind = "
				+ conKind + " parentKind = " + parentModule.Kind + " parentModuleName " + parentModule.name);
			}
		}
		else if (conKind == ModelKind.R)
		{
			// The R table covers l1, l2, trs and arch parents. trs splits on IsFlipped only on the
			// left side, and arch ignores it.
			if (parentModule.Kind == (int)ModuleKind.l1 && isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 135f, 180f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l1 && isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 0f, -180f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			} 
			else if (parentModule.Kind == (int)ModuleKind.l1 && !isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(-180f, 0f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l1 && !isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(180f, 135f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.l2 && isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(45f, 0f, -90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l2 && isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 180f, 90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			} 
			else if (parentModule.Kind == (int)ModuleKind.l2 && !isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 0f, 90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;
			}
			else if (parentModule.Kind == (int)ModuleKind.l2 && !isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(135f, 0f, 90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.trs && isRight)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 180f, 0f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parent = " + parentModule.name;	
			} 
			else if (parentModule.Kind == (int)ModuleKind.trs && !isRight && !parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(180f, 45f, 180f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.trs && !isRight && parentModule.IsFlipped)
			{
				SetLocalRot(parentModule.transform, new Vector3(180f, 0f, -90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parentFlipped = " + parentModule.IsFlipped + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.arch && isRight)
			{
				SetLocalRot(parentModule.transform, new Vector3(45f, -180f, -90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parent = " + parentModule.name;	
			}
			else if (parentModule.Kind == (int)ModuleKind.arch && !isRight)
			{
				SetLocalRot(parentModule.transform, new Vector3(0f, 180f, 90f));
				name = conKind + " parentKind = " + parentModule.Kind + " isRight = " + isRight + " parent = " + parentModule.name;	
			}
			else
			{
				Debug.Log("Can't update connector rot on " + name + " conKind = "
					+ conKind + " parentKind = " + parentModule.Kind + " parentModuleName " + parentModule.name);
			}
		}
		else if (conKind == ModelKind.S)
		{
			ConAxis a1 = null;
			ConAxis a2 = null;

			ConAxis switchOne = null;

			Quad quad = null;

			int ia1 = -1;
			int ia2 = -1;

			for (int i = 0; i < 4; i++)
			{
				if (axes[i] != null && axes[i].S != 1 && axes[i].S != 2)
				{
					if (a1 == null && (i == 0 || i == 2))
					{
						ia1 = i;
						a1 = axes[i];
					}
					if (a2 == null && (i == 1 || i == 3))
					{
						ia2 = i;
						a2 = axes[i];
					}
				}

				if (switchOne == null && axes[i] != null && (axes[i].S == 1 || axes[i].S == 2))
				{
					switchOne = axes[i];
				}
			}
				
			// Only the first filled quad slot is used, and only when there is no switching axis.
			for (int i = 0; i < quads.Length; i++)
			{
				if (quad == null && quads[i].quad != null)
				{
					quad = quads[i].quad;
					break;
				}
			}

			// The joint faces along -(a1 × a2) with a1 as up. Both a1 and a2 must be found, and a
			// quad must be held when no axis is switching.
			Vector3 facing = -Vector3.Cross(a1.axis, a2.axis);

			Quaternion rot = Quaternion.LookRotation(facing, a1.axis);
			bool isSwapped = false;
			if (switchOne != null)
			{
				// The joint faces away from the switching axis, or with no switching axis away
				// from the first quad's forward, so the swapped rotation uses -facing with a2 as up.
				if (SameSide(facing, switchOne.axis))
				{
					rot = Quaternion.LookRotation(-facing, a2.axis);
					isSwapped = true;
				}
			}
			else if (SameSide(facing, quad.transform.forward))
			{
				rot = Quaternion.LookRotation(-facing, a2.axis);
				isSwapped = true;
			}

			SetRotation(rot);

			name = conKind + " axis1 " + ia1 + " axis2 " + ia2 + " swapped " + isSwapped;

		}
		else
		{
			Debug.Log("Can't update connector rot on " + name + " conKind = "
				+ conKind + " parentKind = " + parentModule.Kind + " parentModuleName " + parentModule.name);
		}

	}

	// false if conflict, changed tells if smth changed
	public static bool SyncModuleConnectors(Module module, out bool changed, bool debug)
	{
		// Makes a module's left and right connectors agree on the axes running along the module.
		// Modules missing either connector return true with no change. The inward axis on each
		// side and its outward opposite are found by alignment with the module's right, and the up
		// axes and their opposites by alignment with the module's up.
		var conr = (Connector)module.conRight;
		var conl = (Connector)module.conLeft;
		changed = false;

		if (conr == null || conl == null)
			return true;

		ConAxis axisRight = null;
		ConAxis axisRightOut = null;
		ConAxis axisLeft = null;
		ConAxis axisLeftOut = null;
		ConAxis axisRightUp = null;
		ConAxis axisRightUpOut = null;
		ConAxis axisLeftUp = null;
		ConAxis axisLeftUpOut = null;
		bool isLeftChanged = false;
		bool isRightChanged = false;

		// Each side is matched within Aligned's tolerance. If several axes match, the last
		// matching index wins.
		for (int i = 0; i < 4; i++)
		{
			int opposite = i + 2;
			if (opposite > 3)
				opposite -= 4;
			if (conr.axes [i] != null && Aligned(conr.axes [i].axis, -module.transform.right))
			{
				axisRight = conr.axes [i];
				axisRightOut = conr.axes [opposite];
			}
			if (conr.axes [i] != null && Aligned(conr.axes [i].axis, module.transform.up))
			{
				axisRightUp = conr.axes [i];
				axisRightUpOut = conr.axes [opposite];
			}
			if (conl.axes [i] != null && Aligned(conl.axes [i].axis, module.transform.right))
			{
				axisLeft = conl.axes [i];
				axisLeftOut = conl.axes [opposite];
			}
			if (conl.axes [i] != null && Aligned(conl.axes [i].axis, module.transform.up))
			{
				axisLeftUp = conl.axes [i];
				axisLeftUpOut = conl.axes [opposite];
			}
		}

		// A T = 1 on the opposite of either up axis marks the module as out.
		bool isOut = false;
		isOut = isOut || (axisRightUpOut != null && axisRightUpOut.T == 1);
		isOut = isOut || (axisLeftUpOut != null && axisLeftUpOut.T == 1);

		// When the opposite of either up axis is fixed, the S value written is -1, otherwise 0.
		int outVal = isOut ? -1 : 0;

		// Both inward axes are required; a missing one is a hard failure.
		if (axisRight == null || axisLeft == null)
		{

			Debug.LogError("Cant sync module Connectors on " + module.name 
				+ ", axisRight = " + axisRight + " axisLeft = " + axisLeft);

			return false;
		}

		// axis right is S
		// S on Left
		if (axisRight.S == 1 && axisLeft.S != 1 && axisLeft.R != 1)
		{
			// A pinned S or R on the right side makes the left side R, and its outward axis too.
			// It fails if the left already has T = 1.
			if (axisLeft.T == 1)
			{
				Debug.Log ("Sync conflict S-T on " + module.name);
				return false;
			}
			isLeftChanged = true;
			axisLeft.SetTRS (-1, 1, outVal);
			if (debug)
				Debug.Log ("Change to R on axisLeft, con " + conl.name);
			if (axisLeftOut != null)
			{
				if (axisLeftOut.T == 1)
				{
					Debug.Log ("Sync conflict OUT S-T on " + module.name);
					return false;
				}
				axisLeftOut.SetTRS (-1, 1, outVal);
				if (debug)
					Debug.Log ("Change to R on axisLeftOut, con " + conl.name);
			}
		}

		// R on left
		if (axisRight.R == 1 && axisLeft.S != 1 && axisLeft.R != 1)
		{
			if (axisLeft.T == 1)
			{
				Debug.Log ("Sync conflict R-T on " + module.name);
				return false;
			}
			isLeftChanged = true;
			axisLeft.SetTRS (-1, 1, outVal);
			if (debug)
				Debug.Log ("Change to R on axisLeft, con " + conl.name);
			if (axisLeftOut != null)
			{
				if (axisLeftOut.T == 1)
				{
					Debug.Log ("Sync conflict OUT R-T on " + module.name);
					return false;
				}
				axisLeftOut.SetTRS (-1, 1, outVal);
				if (debug)
					Debug.Log ("Change to R on axisLeftOut, con " + conl.name);
			}
		}

		// T on left
		if (axisRight.T == 1 && axisLeft.T != 1)
		{
			// A pinned T on the right becomes T on the left. It fails if the left has R or S at 1.
			if (axisLeft.R == 1 || axisLeft.S == 1)
			{
				Debug.Log ("Sync conflict T-RS on " + module.name);
				return false;
			}
			isLeftChanged = true;
			axisLeft.SetTRS (1, -1, outVal);
			if (debug)
				Debug.Log ("Change to T on axisLeft, con " + conl.name);
			if (axisLeftOut != null)
			{
				if (axisLeftOut.R == 1 || axisLeftOut.S == 1)
				{
					Debug.Log ("Sync conflict OUT T-RS on " + module.name);
					return false;
				}
				axisLeftOut.SetTRS (1, -1, outVal);
				if (debug)
					Debug.Log ("Change to T on axisLeftOut, con " + conl.name);
			}
		}


		// The same three rules run from left to right, so a value set just above can spread back
		// in this same pass.
		if (axisLeft.S == 1 && axisRight.S != 1 && axisRight.R != 1)
		{
			if (axisRight.T == 1)
			{
				Debug.Log ("Sync conflict S-T on " + module.name);
				return false;
			}
			isRightChanged = true;
			axisRight.SetTRS (-1, 1, outVal);
			if (debug)
				Debug.Log ("Change to R on axisRight, con " + conr.name);
			if (axisRightOut != null)
			{
				if (axisRightOut.T == 1)
				{
					Debug.Log ("Sync conflict OUT S-T on " + module.name);
					return false;
				}
				axisRightOut.SetTRS (-1, 1, outVal);
				if (debug)
					Debug.Log ("Change to R on axisRightOut, con " + conr.name);
			}
		}
			
		if (axisLeft.R == 1 && axisRight.S != 1 && axisRight.R != 1)
		{
			if (axisRight.T == 1)
			{
				Debug.Log ("Sync conflict R-T on " + module.name);
				return false;
			}
			isRightChanged = true;
			axisRight.SetTRS (-1, 1, outVal);
			if (debug)
				Debug.Log ("Change to R on axisRight, con " + conr.name);
			if (axisRightOut != null)
			{
				if (axisRightOut.T == 1)
				{
					Debug.Log ("Sync conflict OUT R-T on " + module.name);
					return false;
				}
				axisRightOut.SetTRS (-1, 1, outVal);
				if (debug)
					Debug.Log ("Change to R on axisRightOut, con " + conr.name);
			}
		}

		if (axisLeft.T == 1 && axisRight.T != 1)
		{
			if (axisRight.R == 1 || axisRight.S == 1)
			{
				Debug.Log ("Sync conflict T-RS on " + module.name);
				return false;
			}
			isRightChanged = true;
			// This branch writes S = -1 rather than outVal on both axes.
			axisRight.SetTRS (1, -1, -1);
			if (debug)
				Debug.Log ("Change to T on axisRight, con " + conr.name);
			if (axisRightOut != null)
			{
				if (axisRightOut.R == 1 || axisRightOut.S == 1)
				{
					Debug.Log ("Sync conflict OUT T-RS on " + module.name);
					return false;
				}
				axisRightOut.SetTRS (1, -1, -1);
				if (debug)
					Debug.Log ("Change to T on axisRightOut, con " + conr.name);
			}
		}


		// R on left
		if (axisRight.R == 2 && axisLeft.R != 2 && axisLeft.T != 2)
		{
			// Temporary R = 2 spreads to the other side when that side's R or S is 0, and the
			// outward axis follows. For example, right R = 2 with left R = 0 and T = 0 gives left
			// R = 2, T = 0.
			if (axisLeft.R == 0 || axisLeft.S == 0)
			{
				isLeftChanged = true;
				axisLeft.R = 2;
				axisLeft.T = 0;

				if (axisLeftOut != null)
				{
					axisLeftOut.R = 2;
					axisLeftOut.T = 0;
				}
			}
		}

		if (axisLeft.R == 2 && axisRight.R != 2 && axisRight.T != 2)
		{
			if (axisRight.R == 0 || axisRight.S == 0)
			{
				isRightChanged = true;
				axisRight.R = 2;
				axisRight.T = 0;

				if (axisRightOut != null)
				{
					axisRightOut.R = 2;
					axisRightOut.T = 0;
				}
			}
		}

		// T on left
		if (axisRight.T == 2 && axisLeft.T != 2 && axisLeft.T == 0)
		{
			// Temporary T = 2 spreads only when the other side's T is 0, clearing R there.
			isLeftChanged = true;
			axisLeft.T = 2;
			axisLeft.R = 0;

			if (axisLeftOut != null)
			{
				axisLeftOut.T = 2;
				axisLeftOut.R = 0;
			}
		}

		if (axisLeft.T == 2 && axisRight.T != 2 && axisRight.T == 0)
		{
			isRightChanged = true;
			axisRight.T = 2;
			axisRight.R = 0;

			if (axisRightOut != null)
			{
				axisRightOut.T = 2;
				axisRightOut.R = 0;
			}
		}

		// On l1 and l2 modules any rotation along the edge fixes both up axes and their opposites as T.
		if (module.Kind == (int)ModuleKind.l1 || module.Kind == (int)ModuleKind.l2)
		{
			// Pinning the up axes to T fails if any of them already holds R or S at 1.
			if  (axisRight.R == 1 || axisLeft.R == 1 || (axisLeftOut != null && axisLeftOut.R == 1)
				|| (axisRightOut != null && axisRightOut.R == 1))
			{
				if (axisRightUp != null && axisRightUp.T != 1)
				{
					if (axisRightUp.R == 1 || axisRightUp.S == 1)
					{
						Debug.Log ("Sync conflict UP T-R on " + module.name);
						return false;
					}
					axisRightUp.SetTRS (1, -1, -1);
					isRightChanged = true;
				}
				if (axisRightUpOut != null && axisRightUpOut.T != 1)
				{
					if (axisRightUpOut.R == 1 || axisRightUpOut.S == 1)
					{
						Debug.Log ("Sync conflict Down T-R on " + module.name);
						return false;
					}
					axisRightUpOut.SetTRS (1, -1, -1);
					isRightChanged = true;
				}
				if (axisLeftUp != null && axisLeftUp.T != 1)
				{
					if (axisLeftUp.R == 1 || axisLeftUp.S == 1)
					{
						Debug.Log ("Sync conflict UP T-R on " + module.name);
						return false;
					}
					axisLeftUp.SetTRS (1, -1, -1);
					isLeftChanged = true;
				}
				if (axisLeftUpOut != null && axisLeftUpOut.T != 1)
				{
					if (axisLeftUpOut.R == 1 || axisLeftUpOut.S == 1)
					{
						Debug.Log ("Sync conflict Down T-R on " + module.name);
						return false;
					}
					axisLeftUpOut.SetTRS (1, -1, -1);
					isLeftChanged = true;
				}
			}
		}

			
		// Changed connectors are re-resolved at once, which can change their owners' IsTurn before
		// the next module is synced.
		if (isRightChanged)
		{
			if (debug)
				Debug.DrawLine (conr.transform.position, conr.transform.position + Vector3.forward * 100, Color.gray, 10);
			conr.ResolveModel ();
		}

		if (isLeftChanged)
		{
			if (debug)
				Debug.DrawLine (conl.transform.position, conl.transform.position + Vector3.forward * 100, Color.gray, 10);
			conl.ResolveModel ();
		}

		changed = isLeftChanged || isRightChanged;
		return true;
	}

	/// <summary>
	/// Syncs every non-central module in Global.inst.modules. It returns false on the first
	/// conflict and keeps the changes already made.
	/// </summary>
	public static bool ResolveConnectorLinks()
	{
		bool isChanged = false;

		foreach (var module in Global.inst.modules)
		{
			if (module.Kind == (int)ModuleKind.central)
				continue;

			bool moduleChanged;
			// A conflict on one module stops the pass; later modules are not synced.
			if (!SyncModuleConnectors(module,  out moduleChanged, false))
				return false;
			if (moduleChanged)
				isChanged = true;
		}

		if (isChanged)
		{
			// Repeats until a full pass changes nothing, because syncing one module can change an
			// axis that a module already visited depends on. A conflict found on a later pass
			// returns false here too.
			return ResolveConnectorLinks();
		}

		return true;
	}
		
	/// <summary>
	/// Applies UpdateLeg to every connector the pool holds.
	/// </summary>
	public static void UpdateLegs(bool isRemove = false)
	{
		var cons = ModelsPool.inst.GetModels(ModelKind.Connector);
		foreach (var m in cons)
		{
			var c = m as Connector;
			c.UpdateLeg(isRemove);
		}
	}

	/// <summary>
	/// Applies UpdateCap to every connector the pool holds; each one must have at least one owner.
	/// </summary>
	public static void UpdateCaps(bool isRemove = false)
	{
		var cons = ModelsPool.inst.GetModels(ModelKind.Connector);
		foreach (var m in cons)
		{
			var c = m as Connector;
			c.UpdateCap(isRemove);
		}
	}

	/// <summary>
	/// The article is this connector's position in the pool's connector list, as text. It shifts
	/// whenever that list's order changes, and List.IndexOf gives "-1" if the connector is absent.
	/// </summary>
	public override string GetArticle()
	{
		return ModelsPool.inst.GetModels(ModelKind.Connector).IndexOf(this).ToString();
	}


	/// <summary>
	/// Draws each present axis for 10 seconds, 100 units long, in red, green, blue and white for
	/// indices 0 to 3, then logs the T, R and S values.
	/// </summary>
	[ContextMenu("CheckConnector")]
	public void CheckConnector()
	{
		if (axes[0] != null)
			Debug.DrawLine(transform.position, transform.position + axes[0].axis * 100, Color.red, 10);
		if (axes[1] != null)
			Debug.DrawLine(transform.position, transform.position + axes[1].axis * 100, Color.green, 10);
		if (axes[2] != null)
			Debug.DrawLine(transform.position, transform.position + axes[2].axis * 100, Color.blue, 10);
		if (axes[3] != null)
			Debug.DrawLine(transform.position, transform.position + axes[3].axis * 100, Color.white, 10);
		// axes[0] and axes[1] must be set, since their values are logged without a null test.
		Debug.Log("Axis 0  T" + axes[0].T + "  R" + axes[0].R + "  S" + axes[0].S);
		Debug.Log("Axis 1  T" + axes[1].T + "  R" + axes[1].R + "  S" + axes[1].S);
		if (axes[2] != null)
			Debug.Log("Axis 2  T" + axes[2].T + "  R" + axes[2].R + "  S" + axes[2].S);
		if (axes[3] != null)
			Debug.Log("Axis 3  T" + axes[3].T + "  R" + axes[3].R + "  S" + axes[3].S);
	}



}
