using UnityEngine;

// The floor under the design: a plane tinted with the design's colour, a grid and a mirror, all
// sized to the design's footprint (Global.UpdateFloor places this object at the bottom of the
// bounds), plus a big floor reaching to the horizon that the draft look hides.
public class Floor : MonoBehaviour {
    public static Floor inst;

    public Renderer floor;
    public Renderer grid;
    // the reflection plane; its parent is switched off in VR
    public Renderer mirror;
    public Renderer bigFloor;

    public Material matFloor, matFloorDraft;
    public Material matGrid, matGridDraft;

    // how much wider and deeper than the design the floor is
    public float margin = 2f;
    // the floor's alpha while the mirror shows through it
    public float mirrorAlpha = 0.5f;

    Vector2 tiles = Vector2.one;
    Color color = Color.white;
    bool isDraft;

    void Awake() {
        inst = this;
    }

    public bool IsFloor { get { return floor.gameObject.activeSelf; } }

    public Vector3 Size {
        set {
            tiles = new Vector2(value.x + margin, value.z + margin);
            Vector3 scale = new Vector3(tiles.x, 1, tiles.y);
            floor.transform.localScale = scale;
            grid.transform.localScale = scale;
            mirror.transform.localScale = scale;
            // one grid cell per unit
            grid.material.mainTextureScale = tiles;
        }
    }

    public Color Color {
        set {
            color = value;
            UpdateFloorAlpha();
        }
    }

    // The floor is see-through while the mirror under it is shown, opaque otherwise.
    public void UpdateFloorAlpha() {
        Color c = isDraft ? matFloorDraft.color : color;
        c.a = mirror.gameObject.activeInHierarchy ? mirrorAlpha : 1f;
        floor.material.color = c;
    }

    public void SetDraftMode(bool isOn) {
        isDraft = isOn;
        floor.sharedMaterial = isOn ? matFloorDraft : matFloor;
        grid.sharedMaterial = isOn ? matGridDraft : matGrid;
        grid.material.mainTextureScale = tiles;
        UpdateFloorAlpha();
    }

    // the bGrid, bFloor and bReflect buttons
    public void ToggleGrid() {
        grid.gameObject.SetActive(!grid.gameObject.activeSelf);
        UI.inst.bGrid.SetOn(grid.gameObject.activeSelf);
    }

    public void ToggleFloor() {
        floor.gameObject.SetActive(!IsFloor);
        UI.inst.bFloor.SetOn(IsFloor);
    }

    public void ToggleMirror() {
        mirror.gameObject.SetActive(!mirror.gameObject.activeSelf);
        UpdateFloorAlpha();
        UI.inst.bReflect.SetOn(mirror.gameObject.activeSelf);
    }
}
