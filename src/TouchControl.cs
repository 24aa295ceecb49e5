/*
 * Interprets touches each frame by finger count: three fingers pan the camera, two zoom it, one
 * handles UI hit testing and taps, and none resets the gesture flags. Each gesture records a
 * baseline on its first frame and passes only frame-to-frame changes to CamControl, while Select
 * reads isZooming and isPanning to pause hovering.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TouchControl : MonoBehaviour
{
	public static TouchControl inst;

	public float zoomKoeff = 1;
	public float dragKoeff = 1;
	public float panKoeff = 1;

	public bool touchActive { get; private set; }
	public bool isZooming { get; private set; }
	private bool isDragging;

	private float lastPointDistance;
	private Vector3 dragPoint = Vector3.zero;
	private Vector3 dragDelta = Vector3.zero;

	public bool isPanning;
	private Vector3 lastPanCenter;

	private void Awake()
	{
		inst = this;
		// Touch handling in Select is enabled only on devices that report touch support.
		touchActive = Input.touchSupported;
		Input.simulateMouseWithTouches = true;
	}

	private void Update()
	{
		if (Input.touchCount == 3) // panning
		{
			isZooming = false;
			isDragging = false;

			if (!isPanning)
			{
				isPanning = true;
				// The first three-finger frame only stores the centroid; later frames send the
				// centroid's movement, scaled by panKoeff.
				lastPanCenter = (Input.touches[0].position + Input.touches[1].position + Input.touches[2].position) / 3;
			}
			else
			{
				Vector3 panCenter = (Input.touches[0].position + Input.touches[1].position + Input.touches[2].position) / 3;
				Vector3 panDelta = (panCenter - lastPanCenter) * panKoeff;

				CamControl.inst.OnDrag(panDelta, true);

				lastPanCenter = (Input.touches[0].position + Input.touches[1].position + Input.touches[2].position) / 3;
			}
		}
		else if (Input.touchCount == 2) // zooming
		{
			isDragging = false;
			isPanning = false;

			if (!isZooming)
			{
				isZooming = true;
				lastPointDistance = Vector3.Distance(Input.touches[0].position, Input.touches[1].position);
			}
			else
			{
				// Zoom follows the change in finger spacing: fingers 100 px apart last frame and
				// 130 px now give OnZoom(30 * zoomKoeff).
				float curPointDist = Vector3.Distance(Input.touches[0].position, Input.touches[1].position);
				float deltaPointDist = curPointDist - lastPointDistance;

				CamControl.inst.OnZoom(deltaPointDist * zoomKoeff);

				lastPointDistance = curPointDist;
			}
		}
		else if (Input.touchCount == 1) // selecting
		{
			if (Input.touches[0].phase == TouchPhase.Began) // detecting touch on UI overlay
            {
				PointerEventData pointerData = new PointerEventData(EventSystem.current);
				pointerData.position = Input.touches[0].position;
				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.current.RaycastAll(pointerData, results);
				// isOver is true only when the topmost UI hit is the game view itself, so touches
				// on overlay controls don't select.
				GameView.inst.isOver = results.Count > 0 && results[0].gameObject == GameView.inst.gameObject;
			}

			if (Input.touches[0].phase == TouchPhase.Ended)
			{
				// The finger's lift is passed to Select.OnClickEnd as a screen position with z set
				// to 0.
				Select.inst.OnClickEnd(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0));
			}

			isZooming = false;
			isPanning = false;
		}
		else
		{
			isZooming = false;
			isDragging = false;
			isPanning = false;
		}
    }

}
