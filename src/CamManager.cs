/*
 * Moves a camera target between preset points as the pointer enters edge areas, and lets the
 * player drag jacks with the mouse. SetCamera, driven by MouseArea, steps the target along x or y
 * and always resets z to zTargetPos. Update raycasts from the cursor each frame Fire1 is held. The
 * first Jack it hits follows the surface under the cursor. A Slot hit hands the jack to
 * SlotManager.JackAttach. Releasing the button elsewhere returns the jack to where it was picked
 * up.
 */
using UnityEngine;

public class CamManager : MonoBehaviour
{
    [Tooltip("il target osservato dalla camera")]
    public Transform camTarget;
    [Tooltip("valore minimo della view port 0-1")]
    public Vector2 minLim;
    [Tooltip("valore minimo della view port 0-1")]
    public Vector2 maxLim;
    [Tooltip("valore minimo del camTarget")]
    public Vector3 minTargetPos;
    [Tooltip("valore massimo del camTarget")]
    public Vector3 maxTargetPos;
    [Tooltip("valore default del camTarget")]
    public Vector3 defTargetPos;
    [Tooltip("valore z del camTarget")]
    public float zTargetPos;

    RaycastHit hit;
    Ray ray;

    bool isHit;
    bool isOutView;

    bool isLeft;
    bool isRight;
    bool isUp;
    bool isDown;

    Transform hitTrn;
    Transform camTrn;
    AudioSource jackCable;

    Vector3 offset;
    Vector3 newTargetPos;
    Vector3 defJackPos;

    Vector2 mPos;
    Vector2 wPos;

    private void Awake()
    {
        isHit = false;
        isOutView = false;
        isLeft = false;
        isRight = false;
        isUp = false;
        isDown = false;
        camTrn = Camera.main.transform;
        // The target starts at defTargetPos with its z replaced by zTargetPos.
        newTargetPos = defTargetPos;
        newTargetPos.z = zTargetPos;
        camTarget.position = newTargetPos;
    }

    public void SetCamera(int val, MouseArea mArea)
    {
        // Each axis has three positions and moves one step per call. From default, up goes to
        // maxTargetPos.y. A following down returns to defTargetPos.y, and only a second down
        // reaches minTargetPos.y. Repeating the direction already reached changes nothing, and any
        // val outside 0 to 3 leaves x and y as they are.
        switch (val)
        {
            case 0: //up
                if (!isUp && !isDown)
                {
                    newTargetPos.y = maxTargetPos.y;
                    isUp = true;
                }
                else if (isDown)
                {
                    newTargetPos.y = defTargetPos.y;
                    isDown = false;
                }
                break;
            case 1: //down
                if (!isDown && !isUp)
                {
                    newTargetPos.y = minTargetPos.y;
                    isDown = true;
                }
                else if (isUp)
                {
                    newTargetPos.y = defTargetPos.y;
                    isUp = false;
                }
                break;
            case 2: //left
                if (!isLeft && !isRight)
                {
                    newTargetPos.x = minTargetPos.x;
                    isLeft = true;
                }
                else if (isRight)
                {
                    newTargetPos.x = defTargetPos.x;
                    isRight = false;
                }
                break;
            case 3: //right
                if (!isRight && !isLeft)
                {
                    newTargetPos.x = maxTargetPos.x;
                    isRight = true;
                }
                else if (isLeft)
                {
                    newTargetPos.x = defTargetPos.x;
                    isLeft = false;
                }
                break;
        }

        newTargetPos.z = zTargetPos;
        camTarget.position = newTargetPos;
    }

    private void Update()
    {
        mPos = Input.mousePosition;
        wPos = Camera.main.ScreenToViewportPoint(mPos);

        if (Input.GetButton("Fire1"))
        {
            ray = Camera.main.ScreenPointToRay(mPos);
            Physics.Raycast(ray, out hit);
            // isHit stops a second jack from being picked up mid-drag. The collider is disabled so
            // later rays do not hit the dragged jack. SlotManager.RemoveAll or the button release
            // turns it back on.
            if (!isHit && hit.transform != null && hit.transform.CompareTag("Jack"))
            {
                isHit = true;
                hitTrn = hit.transform;
                hitTrn.GetComponent<Collider>().enabled = false;
                jackCable = hitTrn.GetComponent<AudioSource>();
                if (jackCable != null)
                {
                    jackCable.Play();
                }
                // The ray is cast again once the collider is off, so the offset is measured from
                // the surface that later frames hit. For example, a jack at z -0.5 over a hit at z
                // 0 gives an offset z of -0.5, and the jack keeps that distance while following
                // the cursor.
                Physics.Raycast(ray, out hit);
                offset = hitTrn.position - hit.point;
                defJackPos = hitTrn.position;
            }

            // A missed raycast leaves hit.transform null, so the jack stays put that frame.
            if (isHit && hitTrn != null && hit.transform != null)
            {
                if (hit.transform.CompareTag("Slot"))
                {
                    // Dropping onto a Slot ends the drag but leaves the collider off until the
                    // slot unplugs the jack.
                    SlotManager newSlot = hit.transform.GetComponent<SlotManager>();
                    newSlot.JackAttach(hitTrn.GetComponent<JackManager>(), defJackPos);
                    hitTrn = null;
                    isHit = false;
                    if (jackCable != null)
                    {
                        jackCable.Stop();
                    }
                    jackCable = null;
                }
                else
                {
                    hitTrn.position = hit.point + offset;
                }
            }
        }
        if (Input.GetButtonUp("Fire1"))
        {
            // hitTrn is still set only if the jack never reached a slot. Such a jack goes back to
            // defJackPos and can be picked up again.
            if (hitTrn != null)
            {
                hitTrn.GetComponent<Collider>().enabled = true;
                hitTrn.position = defJackPos;
                hitTrn = null;
                isHit = false;
                if (jackCable != null)
                {
                    jackCable.Stop();
                }
                jackCable = null;
            }
        }
    }
}
