using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A full-screen UI element behind the rest of the interface: the pointer is over the 3D view
/// while it is over this element and not over a panel or button in front of it.
/// </summary>
public class GameView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static GameView inst;
    public bool isOver;

    private void Awake()
    {
        inst = this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isOver = false;
    }

    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
        isOver = false;
    }
}
