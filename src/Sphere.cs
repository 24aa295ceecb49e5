/*
 * Builds and maintains a resizable box-shaped shell made of strips, corner modules and six drag
 * handles, with a static instance for global access. Awake closes every side but one and builds
 * the shell at unit size. Each handle drag rewrites the size and that side's closed flag, then
 * SetSize rebuilds strips and corners through UpdateModel and moves the handles. axesClosed is the
 * shared state: it decides which face and edge strips are active, which corners exist, how handle
 * values are offset and which sides may open. While a drag runs, drag mode switches the strips to
 * a preview and skips corners; OnDragEnd restores both and notifies Global.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sphere : MonoBehaviour {
  public static Sphere inst;
  public bool showHandles = true;

  /// <summary>
  /// Indexed by each side's AxisID; true means that side is covered by a face strip. Edge strips
  /// and corners appear only where all the sides they join are closed.
  /// </summary>
  public bool[] axesClosed;
  /// <summary>
  /// Per-axis parity flags that OnDrag toggles when a negative-side handle changes the size parity.
  /// UpdateStrips and UpdateHandleParams turn them into oddShift values for each strip and handle.
  /// </summary>
  public bool oddShiftX, oddShiftY, oddShiftZ;
  public Vector3 size { get; private set; }
  public List<Strip> strips;
  public List<Module> corners;
  public List<DragHandle> handles;

  /// <summary>
  /// Distance that face strips sit outside the box half-size. It starts at sqrt(0.5) and
  /// UpdateModel recomputes it from Global scale; scale 1 gives about 0.707.
  /// </summary>
  private float edgeOffset;
  private float sqrt2;
  public bool isDragMode = false;

  private void Awake() {
    inst = this;
    name = "Sphere";
    edgeOffset = Mathf.Pow(0.5f, 0.5f);
    sqrt2 = Mathf.Sqrt(2);
    axesClosed = new bool[6];
    for(int i = 0; i < axesClosed.Length; i++)
      axesClosed[i] = true;
    // Every side starts closed except the bottom.
    axesClosed[(int)AxisID.my] = false;
    // Must exist before Init, because UpdateCorners clears it first.
    corners = new List<Module>();
    Init(Vector3.one);
  }

  private void Init(Vector3 _size) {
    size = _size;
    CreateStrips();
    UpdateCorners();
    CreateDragHandles();
  }

  private void Start() {
    // Runs after Awake has created the handles, which UpdateHandleParams indexes directly.
    UpdateHandleParams();
  }

  public void Destroy() {
    inst = null;
    foreach(var strip in strips)
      strip.Destroy();
    foreach(var corner in corners)
      corner.Destroy();
    foreach(var handle in handles)
      Destroy(handle.gameObject);
    Destroy(gameObject);
  }

  #region DragHandles

  /// <summary>
  /// The list order (+x, -x, +y, -y, +z, -z) is what UpdateHandleParams relies on when it indexes
  /// handles 0 to 5.
  /// </summary>
  private void CreateDragHandles() {
    handles = new List<DragHandle>();
    CreateDragHandle(Vector3.right);
    CreateDragHandle(-Vector3.right);
    CreateDragHandle(Vector3.up);
    CreateDragHandle(-Vector3.up);
    CreateDragHandle(Vector3.forward);
    CreateDragHandle(-Vector3.forward);
  }

  private void CreateDragHandle(Vector3 axis) {
    DragHandle dragHandle = Instantiate(Global.inst.dragHandlePrefab).GetComponent<DragHandle>();
    dragHandle.Init(transform, Vector3.zero, axis, SizeByAxis(axis));
    dragHandle.isSpheric = true;
    dragHandle.minVal = 1;
    dragHandle.maxVal = 1000;
    dragHandle.handleOffset = 2f;
    // All six handles share these callbacks and are told apart by their axis.
    dragHandle.OnDragEvent += OnDrag;
    dragHandle.OnDragBeginEvent += OnDragBegin;
    dragHandle.OnDragEndEvent += OnDragEnd;
    handles.Add(dragHandle);
  }

  public void UpdateDragHandles() {
    foreach(var handle in handles) {
      // Placed on the side opposite its axis, at half the scaled size.
      handle.Pos = -handle.axis * SizeByAxis(handle.axis) * 0.5f * Global.inst.scale;
      bool isClosed = axesClosed[(int)Global.AxisToId(handle.axis)];
      // The value carries the closed flag in its fraction. Size 3 on a closed side gives 3.5 and
      // on an open side gives 3; OnDrag reads any fractional value as closed and floors it to get
      // the size.
      handle.Val = SizeByAxis(handle.axis) + (isClosed ? 0.5f : 0.0f);
    }

    foreach(var handle in handles) {
      //set max handle size, when it exceedr 1000
      int crossSectionTiles = 0;
      // The limit comes from the tile count of the cross-section across the handle's axis, with
      // one extra tile for each closed side. E.g. y=3 and z=4 with all four sides closed gives
      // 5*6=30, so an x handle gets 1000/30=33 by integer division, clamped to 1..50.
      if(Mathf.Abs(handle.axis.x) > 0.99f) {
        crossSectionTiles = ExpandedIntSizeByAxis(Vector3.up) * ExpandedIntSizeByAxis(Vector3.forward);
      } else if(Mathf.Abs(handle.axis.y) > 0.99f) {
        crossSectionTiles = ExpandedIntSizeByAxis(Vector3.right) * ExpandedIntSizeByAxis(Vector3.forward);
      } else if(Mathf.Abs(handle.axis.z) > 0.99f) {
        crossSectionTiles = ExpandedIntSizeByAxis(Vector3.up) * ExpandedIntSizeByAxis(Vector3.right);
      }
      handle.maxVal = Mathf.Clamp(1000 / crossSectionTiles, 1, 50);
    }
  }

  public void SetShowHandles(bool isOn) {
    showHandles = isOn;
    foreach(var handle in handles)
      handle.gameObject.SetActive(isOn);
  }

  #endregion
  #region Get/set
  //get/set

  private float SizeByAxis(Vector3 axis) {
    // For an axis-aligned unit vector this is that size component. It is a magnitude, so it is
    // never negative, and +x and -x give the same value.
    return Vector3.Scale(size, axis).magnitude;
  }

  private float TrueSizeByAxis(Vector3 axis) {
    float s = SizeByAxis(axis);
    if(axesClosed[(int)Global.AxisToId(axis)])
      s += edgeOffset;
    if(axesClosed[(int)Global.AxisToId(-axis)])
      s += edgeOffset;
    return s;
  }

  /// <summary>
  /// Adds one tile for each closed side along the axis, then rounds.
  /// </summary>
  private int ExpandedIntSizeByAxis(Vector3 axis) {
    float s = SizeByAxis(axis);
    if(axesClosed[(int)Global.AxisToId(axis)])
      s += 1;
    if(axesClosed[(int)Global.AxisToId(-axis)])
      s += 1;
    return Mathf.RoundToInt(s);
  }

  private int IntSizeByAxis(Vector3 axis) {
    return Mathf.RoundToInt(SizeByAxis(axis));
  }
  #endregion

  private void CreateFace(Vector3 axis, Vector3 up) {
    Strip strip = Instantiate(Global.inst.stripPrefab).GetComponent<Strip>();
    strip.transform.parent = transform;
    // The face center sits on the box surface along axis, pushed out by edgeOffset. It looks
    // inward (-axis), and its width is the size along its rotated right direction.
    Vector3 pos = transform.position +
                  Vector3.Scale(size, axis) * 0.5f +
                  axis * edgeOffset;
    Quaternion rot = Quaternion.LookRotation(-axis, up);
    float width = SizeByAxis(rot * Vector3.right);
    float length = SizeByAxis(up);
    strip.Init(pos, rot, width, length, false);
    strips.Add(strip);
  }

  private void CreateEdge(Vector3 axis1, Vector3 axis2, Vector3 up) {
    Strip strip = Instantiate(Global.inst.stripPrefab).GetComponent<Strip>();
    strip.transform.parent = transform;
    // An edge strip sits on the diagonal between the two faces it joins, half of edgeOffset out
    // along each of the two axes. It runs along up with a fixed width of one tile.
    Vector3 pos = transform.position +
                  Vector3.Scale(size, axis1 + axis2) * 0.5f +
                  (axis1 + axis2) * edgeOffset * 0.5f;
    Quaternion rot = Quaternion.LookRotation(-axis1 - axis2, up);
    float width = 1;
    float length = SizeByAxis(up);
    strip.Init(pos, rot, width, length, false);
    strips.Add(strip);
  }

  private void CreateStrips() {
    strips = new List<Strip>();
    // Six faces, then twelve edges, one per box edge. UpdateStrips later tells them apart by
    // whether their right direction is axis-aligned.
    CreateFace(Vector3.up, Vector3.forward);
    CreateFace(-Vector3.up, Vector3.right);
    CreateFace(Vector3.right, Vector3.up);
    CreateFace(Vector3.forward, Vector3.right);
    CreateFace(-Vector3.right, Vector3.forward);
    CreateFace(-Vector3.forward, Vector3.up);

    CreateEdge(Vector3.up, -Vector3.right, Vector3.forward);
    CreateEdge(Vector3.up, -Vector3.forward, Vector3.right);
    CreateEdge(-Vector3.up, -Vector3.right, Vector3.forward);
    CreateEdge(-Vector3.up, -Vector3.forward, Vector3.right);
    CreateEdge(-Vector3.up, Vector3.forward, Vector3.right);

    CreateEdge(Vector3.right, -Vector3.forward, Vector3.up);
    CreateEdge(-Vector3.right, Vector3.forward, Vector3.up);
    CreateEdge(Vector3.right, Vector3.forward, Vector3.up);
    CreateEdge(Vector3.up, Vector3.forward, Vector3.right);
    CreateEdge(-Vector3.up, Vector3.right, Vector3.forward);
    CreateEdge(Vector3.up, Vector3.right, Vector3.forward);
    CreateEdge(-Vector3.right, -Vector3.forward, Vector3.up);
  }

  public void Clear() {
    foreach(var strip in strips)
      strip.ClearQuads();
    foreach(var corner in corners)
      corner.ReleaseModels();
  }

  private void UpdateStrips() {
    foreach(var strip in strips) {
      // The axes come from the strip's own rotation: axis1 points outward, axis2 along its length
      // and axis3 across it.
      Vector3 axis1 = -strip.transform.forward;
      Vector3 axis2 = strip.transform.up;
      Vector3 axis3 = strip.transform.right;
      Vector3 pos = transform.position;

      float width;
      // An axis-aligned right direction marks a face strip; edge strips face a diagonal.
      if(Global.IsAxisAligned(axis3)) {
        width = SizeByAxis(axis3);
        pos += Vector3.Scale(size, axis1) * 0.5f * Global.inst.scale + axis1 * edgeOffset;
        bool isClosed = axesClosed[(int)Global.AxisToId(axis1)];
        strip.gameObject.SetActive(isClosed);
        if(!isClosed)
          strip.ClearQuads();
      } else {
        // The outward diagonal has components of about ±0.707, and times sqrt2 they become ±1.
        // E.g. (0, 0.707, -0.707) becomes (0, 1, -1), from which t0 and t1 take the two unit side
        // axes.
        axis1 *= sqrt2;
        width = 1;
        pos += Vector3.Scale(size, axis1) * 0.5f * Global.inst.scale + axis1 * edgeOffset * 0.5f;
        Vector3 t0, t1;
        if(Mathf.Approximately(axis1.x, 0)) {
          t0 = Vector3.up * axis1.y;
          t1 = Vector3.forward * axis1.z;
        } else if(Mathf.Approximately(axis1.y, 0)) {
          t0 = Vector3.right * axis1.x;
          t1 = Vector3.forward * axis1.z;
        } else {
          t0 = Vector3.up * axis1.y;
          t1 = Vector3.right * axis1.x;
        }

        bool isClosed0 = axesClosed[(int)Global.AxisToId(t0)];
        bool isClosed1 = axesClosed[(int)Global.AxisToId(t1)];
        // An edge is shown only when both sides it joins are closed.
        strip.gameObject.SetActive(isClosed0 && isClosed1);
        if(!isClosed0 || !isClosed1)
          strip.ClearQuads();
      }

      float length = SizeByAxis(axis2);

      // Reset on each pass so the toggles below start from the flags alone and don't pile up
      // across updates.
      strip.oddShift = false;
      strip.yOddShift = false;
      // Hidden strips keep their old position and size.
      if(strip.gameObject.activeSelf) {
        strip.transform.position = pos;

        // A strip whose forward is across world x takes the x parity, and its yOddShift also flips
        // when its length runs along +x. When two flags apply to one strip, they cancel each other
        // out.
        if(oddShiftX && Mathf.Abs(Vector3.Dot(Vector3.right, strip.transform.forward)) < 0.1f) {
          strip.oddShift = !strip.oddShift;
          //шелудиво!
          if(Vector3.Dot(strip.transform.up, Vector3.right) > 0.9f) {
            strip.yOddShift = !strip.yOddShift;
          }
        }
        if(oddShiftY && Mathf.Abs(Vector3.Dot(Vector3.up, strip.transform.forward)) < 0.1f) {
          strip.oddShift = !strip.oddShift;
          //шелудиво!
          if(Vector3.Dot(strip.transform.up, Vector3.up) > 0.9f) {
            strip.yOddShift = !strip.yOddShift;
          }
        }
        if(oddShiftZ && Mathf.Abs(Vector3.Dot(Vector3.forward, strip.transform.forward)) < 0.1f) {
          strip.oddShift = !strip.oddShift;
          //шелудиво!
          if(Vector3.Dot(strip.transform.up, Vector3.forward) > 0.9f) {
            strip.yOddShift = !strip.yOddShift;
          }
        }

        //set edges closed
        if(Global.IsAxisAligned(axis3)) {
          // Turn flags record whether the side beyond each end is closed: 1 and 3 for right and
          // left, 0 and 2 for the up and down ends. Edge strips only get 0 and 2, because their
          // right direction is diagonal.
          strip.isTurn[1] = axesClosed[(int)Global.AxisToId(axis3)];
          strip.isTurn[3] = axesClosed[(int)Global.AxisToId(-axis3)];
        }
        if(Global.IsAxisAligned(axis2)) {
          strip.isTurn[0] = axesClosed[(int)Global.AxisToId(axis2)];
          strip.isTurn[2] = axesClosed[(int)Global.AxisToId(-axis2)];
        }

        strip.SetSize(width, length);
      }
    }
  }

  /// <summary>
  /// Maps corner indices 0 to 7 to sign triples; any other index gives zero.
  /// </summary>
  private Vector3 GetCornerDir(int ind) {
    switch(ind) {
      case 0: return new Vector3(1, 1, 1);
      case 1: return new Vector3(-1, 1, 1);
      case 2: return new Vector3(1, 1, -1);
      case 3: return new Vector3(-1, 1, -1);
      case 4: return new Vector3(1, -1, 1);
      case 5: return new Vector3(-1, -1, 1);
      case 6: return new Vector3(1, -1, -1);
      case 7: return new Vector3(-1, -1, -1);
    }
    return Vector3.zero;
  }

  private void ClearCorners() {
    foreach(var corner in corners) {
      corner.Destroy();
    }
    corners.Clear();
  }

  //create single corner
  private Module CreateCorner(int ind) {
    Module corner = Instantiate(Global.inst.modulePrefab).GetComponent<Module>();
    corner.Init(null, 0, (int)ModuleKind.central, -1, -1, false, false);
    corner.transform.parent = transform;
    Vector3 dir = GetCornerDir(ind);
    Vector3 cornerDir = dir;
    cornerDir.y = 0;
    // Faces inward along the corner's horizontal diagonal and is turned upside down for the four
    // bottom corners.
    corner.transform.localRotation = Quaternion.LookRotation(-cornerDir.normalized, Vector3.up * Mathf.Sign(dir.y));
    corners.Add(corner);
    return corner;
  }

  //create all needed corners
  public void UpdateCorners() {
    // Corners are rebuilt from scratch each time, not reused.
    ClearCorners();
    for(int i = 0; i < 8; i++) {
      Vector3 dir = GetCornerDir(i);
      Vector3 x = Vector3.right * Mathf.Sign(dir.x);
      Vector3 y = Vector3.up * Mathf.Sign(dir.y);
      Vector3 z = Vector3.forward * Mathf.Sign(dir.z);
      bool isClosedX = axesClosed[(int)Global.AxisToId(x)];
      bool isClosedY = axesClosed[(int)Global.AxisToId(y)];
      bool isClosedZ = axesClosed[(int)Global.AxisToId(z)];
      // A corner is made only where all three sides that meet there are closed, so opening the
      // bottom removes the four lower corners.
      bool needCorner = isClosedX && isClosedY && isClosedZ;
      if(!needCorner)
        continue;
      Module corner = CreateCorner(i);
      // Placed at the scaled half size, then pushed out horizontally only, by half of edgeOffset
      // per axis, to match the edge strip offsets.
      corner.transform.localPosition = Vector3.Scale(size, dir) * 0.5f * Global.inst.scale;
      dir.y = 0;
      corner.transform.localPosition += dir * edgeOffset * 0.5f;
      corner.UpdateBody();
      corner.ReleaseModels();
      corner.UpdateModels();
    }
  }

  public void UpdateModel() {
    Clear();
    // Equals scale times sqrt(0.5), so it follows any change of Global scale.
    edgeOffset = Mathf.Pow(Global.inst.scale * Global.inst.scale * 0.5f, 0.5f);
    UpdateStrips();
    // Corners stay removed during a drag; OnDragEnd brings them back through this method.
    if(!isDragMode)
      UpdateCorners();

    if(!isDragMode && Global.inst.modules[0].IsFlipped != Global.inst.modules[0].Parent.isFlipped) {
      Global.inst.modules[0].isOut = !Global.inst.modules[0].isOut;
      Global.inst.modules[0].UpdateBody();
    }
    // Links are searched only after every strip has its new size and position.
    foreach(var quad in Global.inst.quads)
      quad.FindLinks();
  }

  /// <summary>
  /// Order matters: the model first, then the handles that read the new size, then the
  /// structure-change notice.
  /// </summary>
  public void SetSize(Vector3 value) {
    size = value;
    UpdateModel();
    UpdateDragHandles();
    Global.inst.OnStructureChanged();
  }

  // In drag mode the strips show one scaled model instead of their quads, and the corners go.
  public void SetDragMode(bool value) {
    isDragMode = value;
    if(isDragMode) {
      foreach(var strip in strips) {
        strip.SetDragMode(true);
      }
      ClearCorners();
    } else {
      foreach(var strip in strips) {
        // Only visible strips leave drag mode; strips on open sides stay hidden and cleared.
        if(strip.gameObject.activeSelf)
          strip.SetDragMode(false);
      }
    }
  }

  #region Handles callbacks
  public void OnDragBegin(DragHandle handle) {
    SetDragMode(true);
  }

  public void OnDrag(DragHandle handle) {
    // if error in hendle val - close axis
    bool isClosed = !Mathf.Approximately(Mathf.Round(handle.Val), handle.Val);
    axesClosed[(int)Global.AxisToId(handle.axis)] = isClosed;

    Vector3 oldSize = size;
    Vector3 axis = handle.axis;
    float flip = 1;
    // A negative-side handle moves the opposite face, so flip turns the position shift. The axis is
    // made positive so the Scale below picks out the component.
    if(axis.x < 0 || axis.y < 0 || axis.z < 0) {
      flip = -flip;
      axis = -axis;
    }
    // Parity is checked before and after the change, so an odd-sized step from the negative side
    // can be detected.
    bool wasSizeEven = IntSizeByAxis(axis) % 2 == 0;
    //set new size
    size = size - Vector3.Scale(size, axis) + axis * Mathf.Floor(handle.Val);
    Vector3 deltaSize = size - oldSize;
    // Moves the center half the change toward the dragged side so the opposite face stays put.
    // Dragging the -x handle from 4 to 5 moves it by -0.5*scale in x.
    transform.position += deltaSize * 0.5f * flip * Global.inst.scale;
    bool isSizeEven = IntSizeByAxis(axis) % 2 == 0;
    // Only a negative-side handle toggles the parity flag, as in the 4 to 5 case; growing from the
    // positive side leaves it as is.
    if(flip < 0 && wasSizeEven != isSizeEven) {
      if(Global.AxisToId(axis) == AxisID.x) {
        oddShiftX = !oddShiftX;
      } else if(Global.AxisToId(axis) == AxisID.y) {
        oddShiftY = !oddShiftY;
      } else if(Global.AxisToId(axis) == AxisID.z) {
        oddShiftZ = !oddShiftZ;
      }
    }
    SetSize(size);
  }

  public void OnDragEnd(DragHandle handle) {
    // Drag mode ends before UpdateModel, so the corners are rebuilt and the handle params come
    // from the final size and sides.
    SetDragMode(false);
    UpdateHandleParams();
    UpdateModel();
    Global.inst.OnStructureChanged();
    Global.inst.OnChanged();
  }
  #endregion

  #region Handle params
  private void UpdateHandleParams() {
    // Even indices are positive sides and odd ones negative. A negative handle's shift is the flag
    // XOR an even size; e.g. oddShiftX false with size.x 4 gives true.
    handles[0].oddShift = oddShiftX;
    handles[1].oddShift = oddShiftX != (Mathf.RoundToInt(size.x) % 2 == 0);
    handles[2].oddShift = oddShiftY;
    handles[3].oddShift = oddShiftY != (Mathf.RoundToInt(size.y) % 2 == 0);
    handles[4].oddShift = oddShiftZ;
    handles[5].oddShift = oddShiftZ != (Mathf.RoundToInt(size.z) % 2 == 0);

    for(int i = 0; i < 6; i++) {
      // Handle i gets the result for AxisID value i, so the AxisID order must match the handle
      // list.
      handles[i].isSphereAllowOpen = IsAllowOpen((AxisID)i);
    }
  }

  /// <summary>
  /// Counts the distinct axes that still have a closed side once this side is ignored, and allows
  /// opening only if at least two do. E.g. if only +y and -y stay closed, the count is 1 and the
  /// answer is false.
  /// </summary>
  private bool IsAllowOpen(AxisID axisId) {
    int count = 0;
    bool isX = false;
    bool isY = false;
    bool isZ = false;
    for(int i = 0; i < 6; i++) {
      if(i == (int)axisId)
        continue;
      if(!axesClosed[i])
        continue;

      Vector3 v = Global.IdToAxis((AxisID)i);
      if(Mathf.Abs(v.x) > 0.9f && !isX) {
        isX = true;
        count++;
      }
      if(Mathf.Abs(v.y) > 0.9f && !isY) {
        isY = true;
        count++;
      }
      if(Mathf.Abs(v.z) > 0.9f && !isZ) {
        isZ = true;
        count++;
      }
    }

    return count > 1;
  }
  #endregion
}
