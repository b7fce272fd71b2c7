/*
 * Handles one socket. JackAttach snaps a dropped jack into place and plays the plug sound. When
 * the jack's side and destination match this slot, it reports to GameManager. RemoveAll returns
 * the jack to its pickup point and restores both lamps to ringing or off.
 */
using UnityEngine;

public class SlotManager : MonoBehaviour
{
    public int id;
    public int tipo; //0 = L, 1 = R;

    public bool isRing;

    public AudioClip jackplug;
    public AudioClip jackunplug;

    public AudioSource jackIn;

    public MeshRenderer slotSpiaRenderer;
    public Material spiaSpenta;
    public Material spiaAccesa;
    public Material spiaInUso;
    public Material spiaConnessa;

    Vector3 rotPos = new Vector3(90, 0, -90);
    Vector3 resetRot = new Vector3(0, 0, -90);
    Vector3 resetPos;

    JackManager myJack;

    bool isCorrectJack;

    public void JackAttach(JackManager jMan, Vector3 orgPos)
    {
        jackIn.clip = jackplug;
        jackIn.Play();
        resetPos = orgPos;
        myJack = jMan;
        myJack.trn.position = transform.position;
        myJack.trn.eulerAngles = rotPos;        
        ConnectSlot();
        myJack.ConnectJack();
        // A match needs equal tipo and jack.slotDest equal to this id. A wrong jack stays plugged
        // with the connected lamp until the slot is clicked.
        if (jMan.tipo == tipo && jMan.slotDest == id)
        {
            isCorrectJack = true;
            GameManager.GM.SlotActive(this);
        }
        else
        {
            isCorrectJack = false;
        }
    }

    public void RingSlot()
    {
        isRing = true;
        slotSpiaRenderer.material = spiaAccesa;
    }

    public void ConnectSlot()
    {
        slotSpiaRenderer.material = spiaConnessa;
    }

    public void UseSlot()
    {
        slotSpiaRenderer.material = spiaInUso;
        myJack.UseJack();
    }

    public void OffSlot()
    {
        slotSpiaRenderer.material = spiaSpenta;
    }

    public void NomoreRing()
    {
        isRing = false;        
    }

    public void RemoveJack()
    {
        isCorrectJack = false;        
    }

    public void OnMouseDown()
    {
        if (!isCorrectJack)
        {
            RemoveAll();
        }
    }

    public void RemoveAll()
    {
        // This re-enables the collider that CamManager disabled on pickup. myJack is cleared
        // before RemoveSlot, so repeated RemoveAll calls, such as the ones from StartDialogo, do
        // nothing.
        if (myJack)
        {
            jackIn.clip = jackunplug;
            jackIn.Play();
            myJack.trn.position = resetPos;
            myJack.trn.eulerAngles = resetRot;
            myJack.trn.GetComponent<Collider>().enabled = true;
            if (isRing)
            {
                RingSlot();
            }
            else
            {
                OffSlot();
            }
            if (myJack.isRing)
            {
                myJack.RingJack(myJack.slotDest);
            }
            else
            {
                myJack.OffJack();
            }
            myJack = null;
            GameManager.GM.RemoveSlot(this);
        }
    }

    
}
