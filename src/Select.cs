/*
 * Tracks what the pointer is over each frame and turns clicks, drags and taps into selection
 * changes for modules, connectors and statels. Input can come from the mouse, from touch
 * (TouchControl calls OnClickEnd), or from the VR trigger with a laser ray. In statel mode only
 * statels are hovered and toggled. Otherwise a hovered connector takes precedence over modules,
 * and a press on it either switches it with the selected connector or selects it. Module clicks
 * set drawSelectionMode, so a drag paints selection on or off. Changes are collected in selChanged
 * and applied once at the end of Update by OnSelectionChanged, which dims unselected modules and
 * rebuilds ghosts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class Select : MonoBehaviour
{
	
	public static Select inst;

	public EventSystem eventSystem;

	/// <summary>
	/// Module whose ghosts are shown; set to the last selected module in OnSelectionChanged.
	/// </summary>
	public Module buildRoot { get; private set; }

	public List<Module> selected;
	private Module over;
	private Statel overStatel;

	private Connector overCon;
	public Connector selectedCon;

	private float lastClickTime;

	private int drawSelectionMode; // 0 is no draw, 1 drawing = select, -1 drawing = deselect
	public bool viewDragLocked;
	/// <summary>
	/// Set by the click handlers and applied once at the end of Update through OnSelectionChanged.
	/// </summary>
	private bool selChanged;

	private Vector3 lastMousePos = Vector3.zero;

	private void Awake()
	{
		inst = this;
		selected = new List<Module>();
	}

	private void Update()
	{
		// Clears all hover state and skips input when a non-VR pointer is off the game view, when
		// the VR laser is over UI, or when a touch zoom or pan is active.
		if (!VRControl.inst.isVR && !GameView.inst.isOver || (VRControl.inst.isVR && VRControl.inst.laser.isOverUI || TouchControl.inst.isZooming || TouchControl.inst.isPanning))
		{
			if (over != null)
				over.IsOver = false;
			over = null;
			if (overStatel != null)
				overStatel.IsOver = false;
			overStatel = null;
			if (overCon != null)
				overCon.SetHighlight(false);
			overCon = null;

			return;
		}

		if (Global.inst.IsStatelMode)
        {
			if (over != null)
				over.IsOver = false;
			over = null;

			Statel statelOverNow = CastSelectionStatel(Input.mousePosition);
			if (overStatel != null && statelOverNow != overStatel)
				overStatel.IsOver = false;
			overStatel = statelOverNow;
			if (overStatel != null)
				overStatel.IsOver = true;
		}
        else
        {
			if (overStatel != null)
				overStatel.IsOver = false;
			overStatel = null;
			// connectors

			Connector conNow = CastSelectionCon(Input.mousePosition);

			// A connector that CanSwitch rates -1 against selectedCon is not hovered.
			if (conNow != null && conNow.CanSwitch(selectedCon) == -1)
				conNow = null;

			// The previous hover loses its highlight unless it is the selected connector, which
			// stays lit.
			if (overCon != null && conNow != overCon && overCon != selectedCon)
				overCon.SetHighlight(false);

			if (conNow != null)
				conNow.SetHighlight(true);

			overCon = conNow;
			if (overCon != null)
				overCon.SetHighlight(true);

			// modules

			Module overNow = null;

			// Modules are hovered only when no connector is hovered or selected, so picking a
			// connector takes precedence.
			if (overCon == null && selectedCon == null)
				overNow = CastSelection(Input.mousePosition);

			if (over != null && overNow != over)
				over.IsOver = false;

			over = overNow;
			if (over != null)
				over.IsOver = true;
		}

		if (Input.GetMouseButtonDown(0))
		{
			OnClickBegin();
		}

		if (VRControl.inst.isVR && OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, VRControl.inst.mainTouch))
        {
			OnClickBegin();
		}

		// A drag fires only when the mouse moved more than 0.1 pixels since the last frame;
		// lastMousePos is refreshed at the end of Update.
		float mouseDist = Vector3.Distance(lastMousePos, Input.mousePosition);
		if (mouseDist > 0.1f && Input.GetMouseButton(0))
		{
			OnClickDrag();
		}

		if (VRControl.inst.isVR && OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, VRControl.inst.mainTouch))
		{
			OnClickDrag();
		}

		if (Input.GetMouseButtonUp(0))
		{
			OnClickEnd(Input.mousePosition);
		}

		if (VRControl.inst.isVR && OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, VRControl.inst.mainTouch))
		{
			// VR passes Vector3.zero; OnClickEnd reads pos only on the non-VR touch path.
			OnClickEnd(Vector3.zero);
		}
		
		// Selection side effects run once per frame, after begin, drag and end have all changed
		// the selection.
		if (selChanged)
        {
			OnSelectionChanged();
		}

		lastMousePos = Input.mousePosition;
	}

	public void OnClickBegin()
    {
		// On touch there is no hover before the finger lands, so the target is raycast again here;
		// touches with more than one finger are ignored.
		if (!VRControl.inst.isVR && TouchControl.inst.touchActive)
        {
			if (Input.touchCount > 1) // too many fingers 
				return;
			if (Global.inst.IsStatelMode)
				overStatel = CastSelectionStatel(Input.mousePosition);
			else if (overCon == null)
				over = CastSelection(Input.mousePosition); // getting around misplacing fingers in crowded scenario
		}

		lastClickTime = Time.time;


		if (overCon != null)
		{
			// A positive CanSwitch switches the hovered connector with the selected one and clears
			// the selection; otherwise the hovered connector becomes the selected one.
			if (overCon.CanSwitch(selectedCon) > 0)
			{
				Global.inst.OnCustomize(false);
				overCon.Switch(selectedCon);
				if (selectedCon != null)
				{
					selectedCon.SetHighlight(false);
					selectedCon = null;

					UI.inst.UpdateActiveMode();
				}
            }
			else
            {
				selectedCon = overCon;

				UI.inst.UpdateActiveMode();
			}
		}

		if (over != null)
        {
			if (!over.IsSelected)
            {
				bool wasGhost = over.IsGhost;
				over.IsSelected = true;

				if (wasGhost) // deselect all other if it was a click onto ghost module, not into selected module
				{
					// going from the end is important, because otherwise item is removed and new size has less elements
					for (int i = selected.Count - 1; i >= 0; i--)
						if (selected[i] != over)
							selected[i].IsSelected = false;
				}

				// A later drag paints selection on (1) or off (-1), depending on whether this
				// click selected or deselected.
				drawSelectionMode = 1;
			}
			else
            {
				over.IsSelected = false;
				drawSelectionMode = -1;
            }


			selChanged = true;
			viewDragLocked = true;
		}

		if (overStatel != null)
        {
			// Clicking a statel toggles its ghost flag.
			overStatel.IsGhost = !overStatel.IsGhost;

			viewDragLocked = true;
		}

	}

	public void OnClickDrag()
    {
		if (!VRControl.inst.isVR && TouchControl.inst.touchActive)
        {
			if (Input.touchCount > 1) // too many fingers 
				return;
			if (overCon == null)
				over = CastSelection(Input.mousePosition); // getting around misplacing fingers in crowded scenario
		}

		// Ghost modules are skipped, so a drag never selects ghosts.
		if (over != null && !over.IsGhost)
        {
            if (drawSelectionMode == 1)
            {
				over.IsSelected = true;
				selChanged = true;
			}
			if (drawSelectionMode == -1)
            {
				over.IsSelected = false;
				selChanged = true;
            }
        }
	}

	public void OnClickEnd(Vector3 pos)
    {
		if (!VRControl.inst.isVR && TouchControl.inst.touchActive)
        {
			if (Input.touchCount > 1) // too many fingers 
				return;
			if (overCon == null)
				over = CastSelection(pos); // getting around misplacing fingers in crowded scenario
		}

		if (overCon == null && selectedCon != null)
        {
			// A release within 0.2 s of the press counts as a tap, and tapping away from
			// connectors drops the selected connector.
			if (Time.time - lastClickTime < 0.2f)
            {
				selectedCon.SetHighlight(false);
				selectedCon = null;

				UI.inst.UpdateActiveMode();
			}
        }

		// Tapping empty space clears the selection: a press at 10.00 s released at 10.15 s clears
		// it, while a longer press leaves it.
		if (over == null)
        {
			if (Time.time - lastClickTime < 0.2f)
			{
				ClearSelection();
			}
        }
        
		// Ending a drag flags a change, so OnSelectionChanged runs with drawSelectionMode back at
		// 0 and can build the ghosts it skips while a drag is in progress.
		if (drawSelectionMode == 1 || drawSelectionMode == -1)
        {
			selChanged = true;
		}
		drawSelectionMode = 0;
		viewDragLocked = false;
	}

	private Module CastSelection(Vector3 pos)
	{
		Ray ray = Camera.main.ScreenPointToRay(pos);

		if (VRControl.inst.isVR)
        {
			if (!VRControl.inst.isSelectMode) // no selecting in calibration mode
				return null;

			ray = VRControl.inst.GetLaserRay();
		}

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, Global.inst.layerMaskBodyGhost))
		{
			// The hit is on a child collider, and the Body on its parent yields the module.
			Body body = hit.collider.transform.parent.GetComponent<Body>();
			if (body)
				return body.module;
		}

		return null;
	}

	private Connector CastSelectionCon(Vector3 pos)
    {
		Ray ray = Camera.main.ScreenPointToRay(pos);

		if (VRControl.inst.isVR)
		{
			if (!VRControl.inst.isSelectMode) // no selecting in calibration mode
				return null;

			ray = VRControl.inst.GetLaserRay();
		}

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Connector")))
		{
			Connector con = hit.collider.GetComponent<Connector>();
			if (con != null)
				return con;
		}

		return null;
	}

	private Statel CastSelectionStatel(Vector3 pos)
	{
		Ray ray = Camera.main.ScreenPointToRay(pos);

		if (VRControl.inst.isVR)
		{
			if (!VRControl.inst.isSelectMode) // no selecting in calibration mode
				return null;

			ray = VRControl.inst.GetLaserRay();
		}

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Statel")))
		{
			Model model = hit.collider.transform.parent.GetComponent<Model>();
			if (model)
            {
				// Only SEC and SEB1 models map to a statel, which is taken from their first owner.
				if (model.kind == ModelKind.SEC || model.kind == ModelKind.SEB1)
					return model.owners[0].GetComponent<Statel>();
			}
		}

		return null;
	}

	public void ClearSelection()
    {
		// The loop ends because setting IsSelected to false takes each module out of selected.
		while (selected.Count > 0)
			selected[0].IsSelected = false;
		selChanged = true;

		Global.inst.DestroyGhosts();
	}

	/// <summary>
	/// Empties the list without changing module flags and forces a selection refresh.
	/// </summary>
	public void Clear()
    {
		selected.Clear();
		overStatel = null;
		selChanged = true;
	}

	private void OnSelectionChanged()
    {
		// When anything is selected, every unselected module is dimmed; with nothing selected, no
		// module is.
		foreach (Module module in Global.inst.modules)
			module.IsDimmed = selected.Count > 0 && !module.IsSelected;

		Global.inst.DestroyGhosts();

		if (selected.Count > 0 && !Global.inst.isMultiSize && drawSelectionMode == 0)
        {
			buildRoot = selected[selected.Count - 1];
			buildRoot.CreateGhosts();
		}

		UI.inst.SelectCurColor();
		UI.inst.SelectCurTex();
		UI.inst.SelectCurSize();

		Global.inst.OnColorChanged();

		selChanged = false;
	}
}
