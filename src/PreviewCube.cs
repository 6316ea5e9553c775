/*
 * Animates a preview cube each frame from flags that Display sets. "waiting" spins the cube
 * steadily and eases it back to the height recorded in Start. "fly" runs a timed spin-up, rise,
 * spin-down and descent, which ends once the rotation is within a degree of a quarter turn.
 * CheckState applies the same quarter-turn test for callers, and Display reads the Cubes list to
 * align a cube with a sibling.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// preview cube state machine
/// 1. waiting: rotate slowly and return to the origin height
/// 2. fly: spin up and rise, then slow down, descend and stop facing one of its sides
/// </summary>
public class PreviewCube : MonoBehaviour {
    [SerializeField]
    private float speed = 10.0f, maxRotateSpeed = 1000f;
    [SerializeField]
    private float rotateSpeed = 10f, rotateTime = 3f, rotateHeight = 1f;
    [SerializeField]
    private float normalRotateSpeed = 50f;
    private float originY;
    /// <summary>
    /// anim is a one-frame request, set by Display("fly") and cleared by the Update that consumes
    /// it. stop true means idle, and rotating marks the timed sequence.
    /// </summary>
    private bool anim = false, stop = true, rotating = false, normalRotate = false;

    [SerializeField]
    private List<PreviewCube> Cubes;
    // Use this for initialization
    void Start() {
        originY = gameObject.transform.position.y;
       
    }


    // Update is called once per frame
    void Update() {

        if (normalRotate) {
            transform.RotateAround(transform.position, transform.up, Time.deltaTime * normalRotateSpeed);
            if (transform.position.y != originY) {
                // Each frame this moves ten times deltaTime of the remaining gap. The cube snaps
                // to originY only if it ends below it.
                transform.Translate(new Vector3(0f, (originY - transform.position.y) * Time.deltaTime * 10f, 0f));
                if (transform.position.y < originY) {
                    transform.Translate(new Vector3(0f, (originY - transform.position.y), 0f));
                }
            }
            return;
        }

        // Runs when "fly" is requested again mid-sequence: the cube is forced down and slowed
        // toward speed. Clearing rotating with rotateTime at 3 lets a later frame restart the
        // sequence.
        if (anim & rotating & !stop) {
            rotateTime = 3f;
            transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);
            transform.Translate(-transform.up * (1f + rotateHeight) * Time.deltaTime * 4f);
            rotateSpeed = rotateSpeed - (rotateSpeed * 0.9f) * Time.deltaTime;
            if (rotateSpeed < speed) {
                rotateSpeed = speed;
            }
            if (transform.position.y < originY) {
                transform.Translate(new Vector3(0f, (originY - transform.position.y), 0f));
            }
            if (rotateSpeed == speed & transform.position.y == originY) {
                rotating = false;
            }
            anim = false;
        } else if (anim & !stop) {
            transform.RotateAround(transform.position, transform.up, Time.deltaTime * speed);
            anim = false;
        } else if (!anim & !stop & !rotating) {
            rotating = true;
            rotateSpeed = 10f;
        } else if (!anim & !stop & rotating) {
            // rotateTime equals 3 only before its first decrement, so the height offset that
            // scales the descent is captured once.
            if (rotateTime == 3f) {
                rotateHeight = gameObject.transform.position.y - originY;
            }
            // Timeline counting down from 3: above 2 the cube rises one unit per second and gains
            // 1000 deg/s per second up to maxRotateSpeed. From 2 to 1.75 it descends at
            // 4*(1+rotateHeight) per second while the spin decays by 0.9 per second. Down to 1 the
            // spin decays twice as fast. Below 1 it keeps decaying until a facing is reached.
            if (rotateTime > 2f) { //first second: spin up and rise
                transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);
                transform.Translate(transform.up * 1f * 1f * Time.deltaTime);
                if (rotateSpeed < maxRotateSpeed) {
                    rotateSpeed = rotateSpeed + 1000f * Time.deltaTime;
                }
            } else if (rotateTime > 1.75f) { //descend while the spin slows down
                transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);
                transform.Translate(-transform.up * (1f + rotateHeight) * Time.deltaTime * 4f);
                rotateSpeed = rotateSpeed - (rotateSpeed * 0.9f) * Time.deltaTime;
            } else if (rotateTime > 1f) { //slow the spin down faster
                transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);
                rotateSpeed = rotateSpeed - (rotateSpeed * 0.9f) * Time.deltaTime * 2;

            } else { // 1s has to stop
                transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);

                // These are angles to near 360, 270, 180 and 90 degrees about the cube's up axis.
                // Being within one degree of any of them snaps the rotation to identity and sets
                // stop.
                float delta0 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(359.9f, transform.up));
                float delta90 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(269.9f, transform.up));
                float delta180 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(179.9f, transform.up));
                float delta360 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(89.9f, transform.up));
                if (delta0 < 1f || delta90 < 1f || delta180 < 1f || delta360 < 1f) {
                    transform.rotation = Quaternion.AngleAxis(0f, transform.up);
                    rotating = false;
                    stop = true;
                }
                rotateSpeed = rotateSpeed - (rotateSpeed) * 1 * Time.deltaTime;
            }
            rotateTime = rotateTime - Time.deltaTime;

        }

    }

    /// <summary>
    /// when player scroll next Cube will do this func 
    /// </summary>
    /// <param name="state"></param>
    public void Display(string state) {
        if (state == "waiting") {
            //这两步是用来打补丁的，new出来的PreviewCube，不会保证四个面都是朝正前方的，用四个中的某个得到角度，保证一样
            Quaternion angle = Quaternion.Euler(0, 0, 0);
            // Takes the rotation of the first listed cube already spinning steadily, or identity
            // if none is, so a newly waiting cube lines up with it.
            foreach (PreviewCube cube in Cubes) {
                if (cube.normalRotate) {
                    angle = cube.transform.rotation;
                    break;
                }
            }
            transform.rotation = angle;

            normalRotate = true;
        }
        if (state == "fly") {
            if (normalRotate) {
                normalRotate = false;
            }
            if (!anim) {
                anim = true;
            }
            // Only an idle cube starts a new sequence with fresh timer and height. While it is
            // flying, setting anim is all that happens.
            if (stop) {
                stop = false;
                rotateTime = 3f;
                rotateHeight = gameObject.transform.position.y - originY;
            }

        }
    }

    /// <summary>
    /// check whether the cube faces one of its four sides
    /// </summary>
    /// <returns></returns>
    public bool CheckState() {
        float delta0 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(359.9f, transform.up));
        float delta90 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(269.9f, transform.up));
        float delta180 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(179.9f, transform.up));
        float delta360 = Quaternion.Angle(transform.rotation, Quaternion.AngleAxis(89.9f, transform.up));
        if (delta0 < 1f || delta90 < 1f || delta180 < 1f || delta360 < 1f) {
            return true;
        }
        return false;
    }

}
