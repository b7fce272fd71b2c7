/*
 * Holds one jack's side, target slot and ringing state, and shows that state through its lamp
 * material. GameManager and SlotManager drive it.
 */
using UnityEngine;

public class JackManager : MonoBehaviour
{
    public int id;
    public int tipo; //0 = L, 1 = R;
    public int slotDest;

    public bool isRing;

    public MeshRenderer jackSpiaRenderer;
    public Material spiaSpenta;
    public Material spiaAccesa;
    public Material spiaInUso;
    public Material spiaConnessa;

    public Transform trn;

    private void Awake()
    {
        trn = transform;
    }

    public void RingJack(int dest)
    {
        slotDest = dest;
        isRing = true;
        jackSpiaRenderer.material = spiaAccesa;
    }

    public void ConnectJack()
    {
        jackSpiaRenderer.material = spiaConnessa;
    }

    public void UseJack()
    {
        jackSpiaRenderer.material = spiaInUso;
    }

    public void OffJack()
    {
        // -1 never equals a slot id, since those are array indices, so a switched-off jack can't
        // make a correct connection.
        slotDest = -1;
        isRing = false;
        jackSpiaRenderer.material = spiaSpenta;
    }
}
