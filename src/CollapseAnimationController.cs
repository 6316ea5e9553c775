/*
 * Animates a collapsing grid, driven by the CollapseController on the same object. At setup it
 * shows as many screws as the ScrewNum parameter asks for, capped at four. As the steps-left count
 * falls, the screws beyond the new count are detached and play their Animation. On collapse, the
 * grid's Child transform sinks with a cubic ease-in during each post-update until four seconds
 * have passed, and is then hidden.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CollapseController))]
public class CollapseAnimationController : GridComponent
{
    const int c_MaxScrewCount = 4;
    [SerializeField]
    List<GameObject> m_Screws = new List<GameObject>();

    const float c_CollapsingAcceleration = 4.0f;
    const float c_CollapsingTime = 4.0f;

    CollapseController m_CollapseController;
    float m_InitialHeightOnCollpase;
    float m_CollapseTimer;
    bool m_IsCollapsing;
    
    protected override void onAwake()
    {
        m_CollapseController = GetComponent<CollapseController>();
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnPostUpdate += onPostUpdate;

        m_CollapseController.OnCollapse += handleOnCollapse;
        m_CollapseController.OnNumOfStepsLeftChanged += handleOnNumOfStepsChanged;
    }

    void onInit(Dictionary<string,int> parameters)
    {
        int numOfScrews = parameters["ScrewNum"];
        if (numOfScrews > c_MaxScrewCount)
            numOfScrews = c_MaxScrewCount;

        // Visits all four slots, so m_Screws must hold four entries whatever ScrewNum is; e.g. a
        // ScrewNum of 2 shows screws 0 and 1 and hides 2 and 3.
        for (int i = 0; i < c_MaxScrewCount; ++i) 
        {
            if (i < numOfScrews)
                m_Screws[i].SetActive(true);
            else
                m_Screws[i].SetActive(false);
        }
    }

    void onPostUpdate(float timeStep)
    {
        if (m_IsCollapsing)
        {
            m_CollapseTimer += timeStep;
            // The drop grows as 4·t³: 0.5 at t = 0.5, 4 at t = 1, and 256 by the four-second
            // limit.
            float relHeight = c_CollapsingAcceleration * m_CollapseTimer * m_CollapseTimer * m_CollapseTimer;
            var floorPos = Grid.Child.transform.localPosition;
            floorPos.y = m_InitialHeightOnCollpase - relHeight;
            Grid.Child.transform.localPosition = floorPos;
            if (m_CollapseTimer > c_CollapsingTime)
            {
                m_IsCollapsing = false;
                Grid.Child.gameObject.SetActive(false);
            }
        }
    }

    void handleOnCollapse()
    {
        m_IsCollapsing = true;
        m_CollapseTimer = 0.0f;
        // The start height is recorded at the moment of collapse, so the fall is measured from
        // wherever the floor sits then.
        m_InitialHeightOnCollpase = Grid.Child.localPosition.y;
    }

    void handleOnNumOfStepsChanged(int prevNum, int currNum)
    {
        if (currNum > c_MaxScrewCount)
            currNum = c_MaxScrewCount;
        if (currNum < 0)
            currNum = 0;
        if (prevNum > c_MaxScrewCount)
            prevNum = c_MaxScrewCount;

        // Walks down from the highest screw that was still shown; e.g. prev 3 and curr 1 release
        // screws 2 then 1. If the count rises, the loop does nothing.
        for (int i = prevNum-1; i >= currNum; --i)
        {
            var screw = m_Screws[i];
            // Once detached, the released screw no longer follows the grid's transform while its
            // animation plays.
            screw.transform.SetParent(null);
            screw.GetComponent<Animation>().Play();
        }
    }
}
