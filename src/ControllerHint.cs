/*
 * Animates an on-screen controller model from player 0's keyboard input. Init first lets the base
 * class bind the input set, then records a rest position and a pressed local position for every
 * key. Each UpdateAnimation call moves the first four keys between those positions on button down
 * and up events and tilts the knob from the two movement axes. Nothing moves while the player is
 * using a joystick.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class ControllerHint : Hint
{
    [SerializeField]
    private Transform m_Knob;
    [SerializeField]
    private List<Transform> m_KeyList;

    private List<Vector3> pressedKeyPosList;
    private List<Vector3> originKeyPosList;

    public override void Init()
    {
        base.Init();

        // Pressed keys sit 0.0003 units lower on local y than their rest position.
        var movement = new Vector3(0.0f, -0.0003f, 0.0f);

        originKeyPosList = new List<Vector3>();
        pressedKeyPosList = new List<Vector3>();
        for (int i = 0; i < m_KeyList.Count; i++)
        {
            originKeyPosList.Add(m_KeyList[i].localPosition);
            pressedKeyPosList.Add(m_KeyList[i].localPosition + movement);
        }
    }

    public override void UpdateAnimation(float deltaTime)
    {
        if (!InputControlManager.Instance.GetPlayerInputSet(0).IsUsingJoystick)
        {
            // Indices 0 to 3 map to positive vertical, negative vertical, positive horizontal and
            // negative horizontal; any further key has no case, so both flags stay false and it
            // never moves.
            for (int i = 0; i < m_KeyList.Count; ++i)
            {
                bool buttonIsPressed = false;
                bool buttonIsUp = false;

                switch (i)
                {
                    case 0:
                        buttonIsPressed = InputSet.GetButtonDown("Vertical");
                        buttonIsUp = InputSet.GetButtonUp("Vertical");
                        break;
                    case 1:
                        buttonIsPressed = InputSet.GetNegativeButtonDown("Vertical");
                        buttonIsUp = InputSet.GetNegativeButtonUp("Vertical");
                        break;
                    case 2:
                        buttonIsPressed = InputSet.GetButtonDown("Horizontal");
                        buttonIsUp = InputSet.GetButtonUp("Horizontal");
                        break;
                    case 3:
                        buttonIsPressed = InputSet.GetNegativeButtonDown("Horizontal");
                        buttonIsUp = InputSet.GetNegativeButtonUp("Horizontal");
                        break;
                }

                if (buttonIsPressed)
                {
                    m_KeyList[i].localPosition = pressedKeyPosList[i];
                }
                else if (buttonIsUp)
                {
                    m_KeyList[i].localPosition = originKeyPosList[i];
                }
            }

            // Each axis value is scaled to degrees, so a full horizontal axis of 1 gives yaw 10
            // and rolls the knob to -10 around world z.
            var yaw = InputSet.GetAxis("Horizontal") * 10.0f;
            var pitch = InputSet.GetAxis("Vertical") * 10.0f;
            m_Knob.rotation = Quaternion.Euler(new Vector3(pitch, 0.0f, -yaw));
        }
    }

    public override void Clean()
    {

    }
}
