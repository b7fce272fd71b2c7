/*
 * While enabled, forwards pointer-enter events to CamManager.SetCamera with this area's id: 0 up,
 * 1 down, 2 left, 3 right.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class MouseArea : MonoBehaviour, IPointerEnterHandler
{
    public int id;
    public CamManager cManager;

    bool isEnabled = false;

    private void Awake()
    {
        isEnabled = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isEnabled)
            cManager.SetCamera(id, this);
    }

    public void SetEnabled()
    {
        isEnabled = true;
    }

    public void SetDisabled()
    {
        isEnabled = false;
    }
}
