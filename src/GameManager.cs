/*
 * Runs the switchboard loop. A call lights one random jack and one random slot on each side, and
 * the player plugs each jack into its lit slot. Once both sides are correctly connected, a
 * scripted conversation plays. Slots report through SlotActive and RemoveSlot on the static GM
 * that Awake sets, so every SlotManager needs this object in the scene. A dialogue entry flagged
 * stop unplugs everything. Removing the last connected slot schedules the next call one second
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager GM;

    public Text testoNpc;
    public Text testoPlayer;
    public Image leftSprite;
    public Image rightSprite;
    public Image mainSprite;
    public Image mainSpriteR;
    public AudioSource suoneria;
    public AudioClip suoneriaClip;
    public SlotManager[] rSlots;
    public SlotManager[] lSlots;
    public JackManager[] rJacks;
    public JackManager[] lJacks;
    public Sprite[] personaggi;
    public Diago[] dialoghi;

    /// <summary>
    /// One dialogue line. attore indexes personaggi and also picks the panel: 0 and 1 use the
    /// player panel, and higher values use the NPC panel. delay is how many seconds the line stays
    /// on screen, and stop ends the conversation after it.
    /// </summary>
    [System.Serializable]
    public class Diago
    {
        public int attore;
        public float delay;
        public bool stop;
        public bool leftIcon;
        public string testo;
    }

    int ranJackL;
    int ranJackR; 
    int ranSlotL;
    int ranSlotR;
    int currentDialogo;

    [HideInInspector]
    public List<SlotManager> connectedSlots = new List<SlotManager>();

    List<SlotManager> callingSlots = new List<SlotManager>();

    bool noClick;

    private void Awake()
    {
        GM = this;
    }

    private void Start()
    {
        // Ids are array indices, and tipo is 0 for left and 1 for right. SlotManager.JackAttach
        // compares these with a jack's tipo and slotDest, so array order decides which slot a call
        // targets.
        for (int i = 0; i < lSlots.Length; i++)
        {
            lSlots[i].id = i;
            lSlots[i].tipo = 0;
        }
        for (int i = 0; i < rSlots.Length; i++)
        {
            rSlots[i].id = i;
            rSlots[i].tipo = 1;
        }
        for (int i = 0; i < lJacks.Length; i++)
        {
            lJacks[i].id = i;
            lJacks[i].tipo = 0;
        }
        for (int i = 0; i < rJacks.Length; i++)
        {
            rJacks[i].id = i;
            rJacks[i].tipo = 1;
        }
        currentDialogo = 0;
        leftSprite.sprite = null;
        leftSprite.enabled = false;
        rightSprite.sprite = null;
        rightSprite.enabled = false;
        mainSprite.sprite = null;
        mainSprite.enabled = false;
        mainSpriteR.sprite = null;
        mainSpriteR.enabled = false;
        testoNpc.text = "";
        testoPlayer.text = "";
        Invoke("CallArrive", 1);
    }

    public void SlotActive(SlotManager slot)
    {
        // Contains keeps a slot from counting twice. The conversation starts when the second
        // distinct correct slot arrives. That stops the ringtone and puts both slots and their
        // jacks in the in-use state.
        if (!connectedSlots.Contains(slot))
        {
            connectedSlots.Add(slot);
            if (connectedSlots.Count == 2)
            {
                suoneria.Stop();
                for (int i = 0; i < 2; i++)
                {
                    connectedSlots[i].UseSlot();
                }
                noClick = true;
                StartCoroutine("StartDialogo");
            }
        }
    }

    public void RemoveSlot(SlotManager slot)
    {
        // Slots not in the list, such as ones holding a wrong jack, are ignored. Each removed slot
        // loses its ring and its lamp. Only once the list is empty is the next call scheduled.
        if (connectedSlots.Contains(slot))
        {
            connectedSlots.Remove(slot);
            slot.NomoreRing();
            slot.OffSlot();
            if (connectedSlots.Count == 0)
            {
                Invoke("CallArrive", 1);
            }
        }
    }

    void CallArrive()
    {
        callingSlots.Clear();
        
        suoneria.clip = suoneriaClip;
        suoneria.Play();
        // The cast applies before the multiplication, so the seed changes once per whole second.
        // For example, Time.time 3.7 gives 3 * 5000 = 15000. The integer Random.Range excludes its
        // upper bound, so each pick is a valid index.
        Random.InitState((int)Time.time * 5000);
        int leftJack = Random.Range(0, lJacks.Length);
        int rightJack = Random.Range(0, rJacks.Length);
        int leftSlot = Random.Range(0, lSlots.Length);
        int rightSlot = Random.Range(0, rSlots.Length);
        // Each jack stores as its destination the index of the slot lit on its own side, which is
        // what JackAttach checks.
        lJacks[leftJack].RingJack(leftSlot);
        rJacks[rightJack].RingJack(rightSlot);
        lSlots[leftSlot].RingSlot();
        rSlots[rightSlot].RingSlot();
    }

    /// <summary>
    /// Plays lines from currentDialogo onwards; a line with stop ends the conversation by
    /// unplugging and switching off everything, and ends the coroutine. currentDialogo is kept
    /// between calls, so the next connected call goes on from the following line.
    /// </summary>
    IEnumerator StartDialogo()
    {
        for (; currentDialogo < dialoghi.Length; )
        {            
            // For attore 0 or 1, the portrait goes on mainSprite or mainSpriteR and the text into
            // testoPlayer. Higher values use leftSprite or rightSprite and testoNpc. leftIcon
            // picks the side in both cases.
            if(dialoghi[currentDialogo].attore <= 1)
            {
                rightSprite.sprite = null;
                rightSprite.enabled = false;
                leftSprite.sprite = null;
                leftSprite.enabled = false;
                if(dialoghi[currentDialogo].leftIcon)
                {
                    mainSprite.sprite = personaggi[dialoghi[currentDialogo].attore];
                    mainSprite.enabled = true;
                    mainSpriteR.sprite = null;
                    mainSpriteR.enabled = false;
                }
                else
                {                    
                    mainSpriteR.sprite = personaggi[dialoghi[currentDialogo].attore];
                    mainSpriteR.enabled = true;
                    mainSprite.sprite = null;
                    mainSprite.enabled = false;
                }
                testoPlayer.text = dialoghi[currentDialogo].testo;
                testoNpc.text = "";
            }
            else
            {
                mainSprite.sprite = null;
                mainSprite.enabled = false;
                mainSpriteR.sprite = null;
                mainSpriteR.enabled = false;
                if (dialoghi[currentDialogo].leftIcon)
                {
                    leftSprite.sprite = personaggi[dialoghi[currentDialogo].attore];
                    leftSprite.enabled = true;
                    rightSprite.sprite = null;
                    rightSprite.enabled = false;
                }
                else
                { 
                    leftSprite.sprite = null;
                    leftSprite.enabled = false;
                    rightSprite.sprite = personaggi[dialoghi[currentDialogo].attore];
                    rightSprite.enabled = true;
                }
                testoPlayer.text = "";
                testoNpc.text = dialoghi[currentDialogo].testo;
            }
            yield return new WaitForSeconds(dialoghi[currentDialogo].delay);
            if (!dialoghi[currentDialogo].stop)
            {
                currentDialogo++;
            }
            else
            {
                currentDialogo++;
                // Slots are emptied before the jacks are switched off. RemoveJack re-enables
                // clicking. RemoveAll relights each jack and, through RemoveSlot, queues the next
                // call with Invoke, which runs only later. The OffJack loops therefore clear the
                // old call without touching the new one.
                for (int i = 0; i < lSlots.Length; i++)
                {
                    lSlots[i].RemoveJack();
                    lSlots[i].RemoveAll();
                }
                for (int i = 0; i < rSlots.Length; i++)
                {
                    rSlots[i].RemoveJack();
                    rSlots[i].RemoveAll();
                }
                for (int i = 0; i < lJacks.Length; i++)
                {
                    lJacks[i].OffJack();
                }
                for (int i = 0; i < rJacks.Length; i++)
                {
                    rJacks[i].OffJack();
                }
                leftSprite.sprite = null;
                leftSprite.enabled = false;
                rightSprite.sprite = null;
                rightSprite.enabled = false;
                mainSprite.sprite = null;
                mainSprite.enabled = false;
                testoNpc.text = "";
                testoPlayer.text = "";
                mainSpriteR.sprite = null;
                mainSpriteR.enabled = false;
                yield break;
            }
        }
        // This is reached only when the last entry lacks stop, so nothing is unplugged. Later
        // starts find currentDialogo at the end and skip the loop.
        yield return new WaitForEndOfFrame();
    }
}
