/*
 * Lays out and animates a list of UI selectables along one axis. It either keeps the selected item
 * inside a fixed-size panel or keeps it at a centre slot with wrap-around. PushItem adds items and
 * links up/down (or left/right) navigation in a ring; CalculateItemPosition arranges them for
 * centre mode, and SetupNavigation can relink them all. Scroll records the selected index and sets
 * a start and a target offset. Update then eases from one to the other over ScrollTime, moving the
 * item root in panel mode or every item in centre mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Scroller : MonoBehaviour
{
    private enum ScrollDirection
    {
        LeftToRight,
        UpToDown
    }

    [SerializeField]
    private RectTransform m_ItemRoot = null;

    // Default scroll direction
    [SerializeField]
    private ScrollDirection m_ScrollDirection = ScrollDirection.UpToDown;

    [SerializeField]
    private bool CenterScroller = false;
    [SerializeField]
    private int CenterIndex = 0;
    [SerializeField]
    private float CenterSize = 500.0f;
    [SerializeField]
    private float OptionSize = 265.0f;
    [SerializeField]
    private float PanelSize = 720.0f;
    [SerializeField]
    private float ScrollTime = 0.3f;

    /// <summary>
    /// In centre mode this holds the root's centring position; for left-to-right it ends up as the
    /// root's x.
    /// </summary>
    private float CenterPos = 0.0f;

    private List<Selectable> m_Items = new List<Selectable>();

    private int m_CurrentSelectedIndex = 0;

    /// <summary>
    /// Target and start offsets for the eased scroll; in centre mode they are offsets added to each
    /// item's slot position.
    /// </summary>
    private float m_PanelPos = 0.0f;
    private float m_PreviousPanelPos = 0.0f;

    private bool m_IsMoving = false;
    private float m_Timer = 0.0f;

    /// <summary>
    /// Each call wraps the current list; centre-mode rotations assign a new list to m_Items, so a
    /// view taken earlier keeps showing the old order.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<Selectable> Items
    {
        get
        {
            return new System.Collections.ObjectModel.ReadOnlyCollection<Selectable>(m_Items);
        }
    }

    private void Awake()
    {
        if (m_ItemRoot == null)
        {
            // Without an assigned root, the scroller moves its own RectTransform.
            m_ItemRoot = transform as RectTransform;
        }
    }

    public void CalculateItemPosition()
    {
        // Centre mode rotates the list so the original first item lands on the middle index.
        // Example with five items A to E: midIndex is 2, D and E become the first siblings, and
        // the list becomes D, E, A, B, C, which puts A at index 2.
        if (this.CenterScroller && m_Items.Count > 0)
        {
            int midIndex = m_Items.Count / 2;

            // Move the last half of the items to the front
            for (int i = 0; i < midIndex; i++)
            {
                var firstChild = m_Items[m_Items.Count - i - 1];
                firstChild.transform.SetAsFirstSibling();
            }

            var firstPart = m_Items.Skip(m_Items.Count - midIndex).ToList();
            var lastPart = m_Items.Take(m_Items.Count - midIndex).ToList();
            m_Items = firstPart.Concat(lastPart).ToList();

            // With the default sizes and five items, CenterPos is 2 * 265 + 250 = 780, the middle
            // of the centre slot; left-to-right turns this into -780 + 360 = -420 so the slot sits
            // at the panel's middle.
            CenterPos = (float)(midIndex * OptionSize + CenterSize / 2.0f);

            var itemRootPos = m_ItemRoot.anchoredPosition;

            if (m_ScrollDirection == ScrollDirection.UpToDown)
            {
                itemRootPos.y = CenterPos;
            }
            else if (m_ScrollDirection == ScrollDirection.LeftToRight)
            {
                itemRootPos.x = -CenterPos + PanelSize / 2.0f;
                CenterPos = itemRootPos.x;
            }

            m_ItemRoot.anchoredPosition = itemRootPos;

            int center_index = m_Items.Count / 2;
            for (int i = 0; i < m_Items.Count; ++i)
            {
                var rect = m_Items[i].GetComponent<RectTransform>();

                var position = rect.anchoredPosition;

                if (m_ScrollDirection == ScrollDirection.UpToDown)
                {
                    position.x = rect.sizeDelta.x / 2.0f;

                    // Items before the centre each take one OptionSize slot, the centre takes
                    // CenterSize, and later items are shifted past it; with defaults and five
                    // items the y values are 132.5, 397.5, 780, 1162.5 and 1427.5.
                    if (i > center_index)
                        position.y = OptionSize / 2.0f + OptionSize * (i - 1) + CenterSize;
                    else if (i == center_index)
                        position.y = OptionSize * i + CenterSize / 2.0f;
                    else
                        position.y = OptionSize / 2.0f + OptionSize * i;
                }
                else if (m_ScrollDirection == ScrollDirection.LeftToRight)
                {
                    if (i > center_index)
                        position.x = OptionSize / 2.0f + OptionSize * (i - 1) + CenterSize;
                    else if (i == center_index)
                        position.x = OptionSize * i + CenterSize / 2.0f;
                    else
                        position.x = OptionSize / 2.0f + OptionSize * i;

                    position.y = -rect.sizeDelta.y / 2.0f;
                }

                m_Items[i].GetComponent<RectTransform>().anchoredPosition = position;
            }
        }
    }

    public void SetupNavigation()
    {
        for (int i = 0; i < m_Items.Count; ++i)
        {
            Selectable cur = m_Items[i];
            // Adding the count before the modulo keeps index -1 in range, so the first item's
            // previous neighbour is the last one and navigation forms a ring.
            Selectable prev = m_Items[(i - 1 + m_Items.Count) % m_Items.Count];
            Selectable next = m_Items[(i + 1) % m_Items.Count];

            // Up and down become left and right for horizontal scrolling; the reverse direction is
            // taken as the enum value right after dirUp.
            var dirUp = m_ScrollDirection == ScrollDirection.UpToDown ?
                NavigationDirection.Up : NavigationDirection.Left;
            var dirDown = dirUp + 1;

            cur.navigation = cur.navigation.GetModifiedNavigation(dirUp, prev);
            cur.navigation = cur.navigation.GetModifiedNavigation(dirDown, next);
        }
    }

    public void PushItem(Selectable item)
    {
        m_Items.Add(item);

        // The new last item links back to the one before it and forward to the first, keeping the
        // ring closed; with a single item, (-1) % 1 is 0, so it links to itself.
        Selectable prev = m_Items[(m_Items.Count - 2) % m_Items.Count];
        Selectable fist = m_Items[0];

        var dirUp = m_ScrollDirection == ScrollDirection.UpToDown ?
            NavigationDirection.Up : NavigationDirection.Left;
        var dirDown = dirUp + 1;

        prev.navigation = prev.navigation.GetModifiedNavigation(dirDown, item);
        item.navigation = item.navigation.GetModifiedNavigation(dirUp, prev);

        item.navigation = item.navigation.GetModifiedNavigation(dirDown, fist);
        fist.navigation = fist.navigation.GetModifiedNavigation(dirUp, item);
    }

    private void Update()
    {
        if (!m_IsMoving)
            return;

        m_Timer += Time.deltaTime;
        float prog = m_Timer / ScrollTime;

        if (!CenterScroller)
        {
            var itemRootPos = m_ItemRoot.anchoredPosition;
            // LeftToRight is value 0 and UpToDown is 1, so this bitwise test selects the x axis
            // for left-to-right.
            if ((m_ScrollDirection & ScrollDirection.UpToDown) == 0)
            {
                itemRootPos.x = EasingFunction.EaseOutQuad(m_PreviousPanelPos, m_PanelPos, prog);
            }
            else
            {
                itemRootPos.y = EasingFunction.EaseOutQuad(m_PreviousPanelPos, m_PanelPos, prog);
            }
            m_ItemRoot.anchoredPosition = itemRootPos;
        }
        else
        {
            // Centre mode lays items out as CalculateItemPosition does, but it uses the centre
            // item's actual size and adds the eased offset.
            int center_index = m_Items.Count / 2;
            var centerItemSize = m_Items[center_index].GetComponent<RectTransform>().sizeDelta;

            float scrollVal = EasingFunction.EaseOutQuad(m_PreviousPanelPos, m_PanelPos, prog);

            for (int i = 0; i < m_Items.Count; ++i)
            {
                var rect = m_Items[i].GetComponent<RectTransform>();

                var position = rect.anchoredPosition;

                if (m_ScrollDirection == ScrollDirection.UpToDown)
                {
                    position.x = rect.sizeDelta.x / 2.0f;

                    if (i > center_index)
                        position.y = OptionSize / 2.0f + OptionSize * (i - 1) + centerItemSize.y;
                    else if (i == center_index)
                        position.y = OptionSize * i + centerItemSize.y / 2.0f;
                    else
                        position.y = OptionSize / 2.0f + OptionSize * i;

                    position.y += scrollVal;
                }
                else if (m_ScrollDirection == ScrollDirection.LeftToRight)
                {
                    if (i > center_index)
                        position.x = OptionSize / 2.0f + OptionSize * (i - 1) + centerItemSize.x;
                    else if (i == center_index)
                        position.x = OptionSize * i + centerItemSize.x / 2.0f;
                    else
                        position.x = OptionSize / 2.0f + OptionSize * i;

                    position.x += scrollVal;

                    position.y = -rect.sizeDelta.y / 2.0f;
                }

                m_Items[i].GetComponent<RectTransform>().anchoredPosition = position;
            }
        }

        // Movement stops once progress has passed 1, after that frame has applied its position.
        if (prog > 1.0f)
            m_IsMoving = false;
    }

    public void Scroll(int index)
    {
        m_CurrentSelectedIndex = index;

        if (!CenterScroller)
        {
            setNextPanelPos();
        }
        else
        {
            setCenterPanelPos();
        }
    }

    private void setNextPanelPos()
    {
        if (m_ScrollDirection == ScrollDirection.UpToDown)
        {
            // Panel mode scrolls only when the selection leaves the visible window. Example with
            // defaults: from offset 0, selecting index 2 gives 3 * 265 = 795 > 720, so the target
            // becomes 75; selecting index 0 afterwards gives 0 < 75, and the target returns to 0.
            if ((m_CurrentSelectedIndex + 1) * OptionSize > PanelSize + m_PanelPos)
            {
                m_PanelPos = (m_CurrentSelectedIndex + 1) * OptionSize - PanelSize;
                // Easing starts from the root's current position, so a scroll that interrupts
                // another begins from where the root was.
                m_PreviousPanelPos = m_ItemRoot.anchoredPosition.y;

                m_IsMoving = true;

                m_Timer = 0.0f;
            }

            if (m_CurrentSelectedIndex * OptionSize < m_PanelPos)
            {
                m_PanelPos = m_CurrentSelectedIndex * OptionSize;
                m_PreviousPanelPos = m_ItemRoot.anchoredPosition.y;

                m_IsMoving = true;

                m_Timer = 0.0f;
            }
        }
        else if (m_ScrollDirection == ScrollDirection.LeftToRight)
        {
            // Left-to-right uses negative offsets: selecting index 2 from offset 0 gives 795 > 720
            // and a target of 720 - 795 = -75.
            if ((m_CurrentSelectedIndex + 1) * OptionSize > PanelSize - m_PanelPos)
            {
                m_PanelPos = PanelSize - (m_CurrentSelectedIndex + 1) * OptionSize;
                m_PreviousPanelPos = m_ItemRoot.anchoredPosition.x;

                m_IsMoving = true;

                m_Timer = 0.0f;
            }

            if (m_CurrentSelectedIndex * OptionSize < -m_PanelPos)
            {
                m_PanelPos = -m_CurrentSelectedIndex * OptionSize;
                m_PreviousPanelPos = m_ItemRoot.anchoredPosition.x;

                m_IsMoving = true;

                m_Timer = 0.0f;
            }
        }
    }

    private void setCenterPanelPos()
    {
        // Selecting the index that is already the centre does nothing.
        if (m_CurrentSelectedIndex != CenterIndex)
        {
            if (m_ScrollDirection != ScrollDirection.UpToDown)
            {
                // Wrapping from the last index to 0 counts as moving forward, and from 0 to the
                // last as moving back; otherwise the direction comes from comparing the two
                // indices.
                bool isUpToDown =
                    m_CurrentSelectedIndex == 0 && CenterIndex == m_Items.Count - 1;

                bool isDownToUp =
                    m_CurrentSelectedIndex == m_Items.Count - 1 && CenterIndex == 0;

                isUpToDown = isUpToDown ||
                    (!isUpToDown && !isDownToUp && m_CurrentSelectedIndex > CenterIndex);

                isDownToUp = isDownToUp ||
                    (!isDownToUp && !isUpToDown && CenterIndex > m_CurrentSelectedIndex);

                if (isUpToDown)
                {
                    // Moving forward sends the first item to the end of both the list and the
                    // sibling order. The offset starts at half the centre plus half an option (250
                    // + 132.5 = 382.5 with defaults), so items slide from their old places to
                    // their new slots.
                    m_Items[0].transform.SetAsLastSibling();

                    var restPart = m_Items.Skip(1).ToList();
                    var firstPart = m_Items.Take(1).ToList();
                    m_Items = restPart.Concat(firstPart).ToList();

                    m_PreviousPanelPos = CenterSize / 2.0f + OptionSize / 2.0f;
                    m_PanelPos = 0.0f;
                }
                else if (isDownToUp)
                {
                    // Moving back brings the last item to the front and starts from the matching
                    // negative offset.
                    m_Items[m_Items.Count - 1].transform.SetAsFirstSibling();

                    var restPart = m_Items.Skip(m_Items.Count - 1).ToList();
                    var firstPart = m_Items.Take(m_Items.Count - 1).ToList();
                    m_Items = restPart.Concat(firstPart).ToList();

                    m_PreviousPanelPos = -CenterSize / 2.0f - OptionSize / 2.0f;
                    m_PanelPos = 0.0f;
                }
            }

            // For up-to-down scrolling no rotation happens and the offsets keep their earlier
            // values, so only the timer restarts.
            m_IsMoving = true;
            m_Timer = 0.0f;

            // Later calls compare against this index.
            CenterIndex = m_CurrentSelectedIndex;
        }
    }
}
