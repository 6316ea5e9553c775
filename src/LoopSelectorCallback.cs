/*
 * Turns a Selector's value changes into prev and next callbacks. onValueChanged compares the new
 * integer value with the last one to set Direction, then fires the delegate that matches. With
 * Round set, landing on either end moves the selector to one step inside the opposite end instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoopSelectorCallback : MonoBehaviour {

    public int Direction = 0; // from -1 to 1 => left to right

    private int boundaryMin;
    private int boundaryMax;
    private int PreValue = -1;
    public bool Round = false;
    private Selector selector;
    private Action prevDelegate = null;
    private Action nextDelegate = null;
    public Action PrevDelegate { set { prevDelegate = value; } }
    public Action NextDelegae { set { nextDelegate = value; } }
    // Use this for initialization
    void Awake() {
        selector = gameObject.GetComponent<Selector>();
        PreValue = (int)selector.value;
    }

    void OnEnable() {

    }

    void OnDisable() {
    }

    public void onValueChanged(float value) {
        // An equal value leaves Direction at its previous sign.
        if ((int)value > PreValue) { //right and down
            Direction = 1;
        } else if ((int)value < PreValue) { //left and up
            Direction = -1;
        }
        boundaryMin = (int)selector.minValue;
        boundaryMax = (int)selector.maxValue;
        // Example: with min 0 and max 4, moving right onto 4 sets PreValue to 0 and the value to
        // 1, so 1 then compares as a step right. The call for 4 fires nothing.
        if (Round) {
            if (Direction == 1 && (int)value == boundaryMax) {
                PreValue = boundaryMin;
                selector.SetValueWithCallback(boundaryMin + 1);
                return;
            } else if (Direction == -1 && (int)value == boundaryMin) {
                PreValue = boundaryMax;
                selector.SetValueWithCallback(boundaryMax - 1);
                return;
            }
        }
        PreValue = (int)value;

        if (prevDelegate != null && Direction == -1) {
            prevDelegate();
        } else if (nextDelegate != null && Direction == 1) {
            nextDelegate();
        }

    }
}
