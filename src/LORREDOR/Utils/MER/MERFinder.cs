/*
 * Finds the largest empty rectangle inside a floorplan rectangle that overlaps none of the solid
 * block rectangles, with y growing downward. The constructor turns each block into a top-side
 * event and a bottom-side event. It adds a zero-height strip at the floorplan's bottom as one last
 * top event, sorts all events by y, and seeds the interval tree with the blocks' x-coordinates and
 * one window across the floorplan from its top. Find sweeps the events in order. A top side
 * measures the rectangle under each window it meets and inserts the uncovered parts as windows. A
 * bottom side inserts a new window between the nearest blocks still crossing that line.
 */
using LORREDOR.DataStructure;
using System.Collections.Generic;
using UnityEngine;


namespace LORREDOR.Utils.MER
{

    public class MERFinder
    {
        private Rect m_floorplanRect;
        /// <summary>
        /// These are the caller's blocks with the bottom strip added last; rectIndex in each event
        /// points into this list.
        /// </summary>
        private List<Rect> m_solidBlockRects;
        private List<BlockHorSideToProcess> m_blockHorSidesToProcess;
        /// <summary>
        /// These hold the floored xMin and xMax of blocks whose top side has been swept and whose
        /// bottom side has not; each key is also its own value.
        /// </summary>
        private AVLTree<float, float> m_tempTreeL;
        private AVLTree<float, float> m_tempTreeR;
        private IntervalTree m_intervalTree;

        public MERFinder(Rect floorplanRect, List<Rect> solidBlockRects)
        {
            m_floorplanRect = floorplanRect;

            m_tempTreeL = new AVLTree<float, float>();
            m_tempTreeR = new AVLTree<float, float>();

            m_intervalTree = new IntervalTree();

            if (solidBlockRects != null)
            {
                // The capacity covers two sides per block plus the single floor strip event.
                m_blockHorSidesToProcess = new List<BlockHorSideToProcess>(2 * solidBlockRects.Count + 1);
                // This copy means adding the bottom strip below does not change the caller's list.
                m_solidBlockRects = new List<Rect>(solidBlockRects);

                List<float> inputListForIntervalTree = new List<float>();

                for (int i = 0; i < solidBlockRects.Count; i++)
                {
                    Rect rect = m_solidBlockRects[i];

                    // With y pointing down, the top side is at yMin and the bottom side at yMax.
                    m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(rect.yMin, i, BoundaryType.Top));
                    m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(rect.yMax, i, BoundaryType.Bottom));

                    inputListForIntervalTree.Add(rect.xMin);
                    inputListForIntervalTree.Add(rect.xMax);
                }

                // The x-coordinates of all blocks go into the interval tree in ascending order.
                inputListForIntervalTree.Sort();

                for (int i = 0; i < inputListForIntervalTree.Count; i++)
                {
                    float key = inputListForIntervalTree[i];
                    m_intervalTree.Add(key, new IntervalTreeNodeValue(key));
                }
            }
            else
            {
                // The minimum capacity will be one since there will always be ground level, 
                // in case there is no input block.
                m_blockHorSidesToProcess = new List<BlockHorSideToProcess>(1);
                m_solidBlockRects = new List<Rect>(1);
            }

            // This is to create the bottom block of the floor
            Rect bottomSlip = new Rect(0, m_floorplanRect.yMax, m_floorplanRect.width, 0);

            // Only a top event is added for the strip, so every window still open at the end is
            // measured down to the floorplan's bottom edge.
            m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(floorplanRect.yMax, m_solidBlockRects.Count, BoundaryType.Top));
            m_solidBlockRects.Add(bottomSlip);

            // Events are sorted by y. At equal y, bottom sides come before top sides, so the
            // window a block opens as it ends is already there when a block starting at the same y
            // is processed. Remaining ties are ordered by the block's xMin.
            m_blockHorSidesToProcess.Sort(
                delegate (BlockHorSideToProcess a, BlockHorSideToProcess b)
                {
                    if (a.y < b.y)
                    {
                        return -1;
                    }
                    else
                    if (a.y > b.y)
                    {
                        return 1;
                    }
                    else
                    {
                        if (a.boundaryType != b.boundaryType)
                        {
                            return a.boundaryType == BoundaryType.Bottom ? -1 : 1;
                        }
                        if (m_solidBlockRects[a.rectIndex].xMin < m_solidBlockRects[b.rectIndex].xMin)
                        {
                            return -1;
                        }
                        else
                        if (m_solidBlockRects[a.rectIndex].xMin > m_solidBlockRects[b.rectIndex].xMin)
                        {
                            return 1;
                        }
                        return 0;
                    }
                }
            );


            m_intervalTree.UpdateDiscriminants();
            // The first window spans the whole floorplan width, with its upper edge at the
            // floorplan's top.
            m_intervalTree.InsertWindow(new Window(m_floorplanRect.xMin, m_floorplanRect.xMax, m_floorplanRect.yMin));

            // Initialize temp AVLTreeL 
            m_tempTreeL.Add(Mathf.Floor(m_floorplanRect.xMin), Mathf.Floor(m_floorplanRect.xMin));
            m_tempTreeR.Add(Mathf.Floor(m_floorplanRect.xMax), Mathf.Floor(m_floorplanRect.xMax));
        }

        private class BlockHorSideToProcess
        {
            // Y coordinate of the horizontal side of the rectangle
            public float y;
            // Index of the rectangle that this horizontal side belongs to.
            public int rectIndex;
            // 0 == Top     (y-axis is pointing downward)
            // 1 == Bottom  (y-axis is pointing downward)
            public BoundaryType boundaryType;

            public BlockHorSideToProcess(float y, int rectIndex, BoundaryType boundaryType)
            {
                this.y = y;
                this.rectIndex = rectIndex;
                this.boundaryType = boundaryType;
            }
        }

        private enum BoundaryType
        {
            Top,
            Bottom,
        }

        public bool Find(out Rect merRect)
        {
            // merRect starts empty, so the first candidate with positive area replaces it.
            merRect = new Rect(0, 0, 0, 0);

            for (int i = 0; i < m_blockHorSidesToProcess.Count; i++)
            {
                BlockHorSideToProcess sideToProcess = m_blockHorSidesToProcess[i];
                Rect sideRect = m_solidBlockRects[sideToProcess.rectIndex];

                if (sideToProcess.boundaryType == BoundaryType.Top)
                {
                    List<Window> windows = m_intervalTree.GetIntersectingWindows(sideRect.xMin, sideRect.xMax);
                    if (windows != null)
                    {
                        for (int j = 0; j < windows.Count; j++)
                        {
                            Window window = windows[j];

                            // The candidate spans the window horizontally, from the window's upper
                            // edge h down to this block's top. For example, a window with l=0,
                            // r=10, h=0 and a block top at y=4 give a candidate of 10 by 4, area
                            // 40.
                            Rect intersectingRect = new Rect(window.l, window.h, window.r - window.l, sideRect.yMin - window.h);

                            if ((intersectingRect.width * intersectingRect.height) > (merRect.width * merRect.height))
                            {
                                merRect = intersectingRect;
                            }

                            // The block cuts off the window's left part, its right part or its
                            // middle, and the uncovered pieces are inserted at the same h. A block
                            // at x 3 to 6 inside a window from 0 to 10 leaves [6,10] and [0,3]; a
                            // block covering the whole window leaves nothing.
                            if (window.l >= sideRect.xMin && window.r > sideRect.xMax)
                            {
                                Window w2 = new Window(sideRect.xMax, window.r, window.h);
                                m_intervalTree.InsertWindow(w2);
                            }
                            else
                            if (window.l < sideRect.xMin && window.r <= sideRect.xMax)
                            {
                                Window w2 = new Window(window.l, sideRect.xMin, window.h);
                                m_intervalTree.InsertWindow(w2);
                            }
                            else
                            if (window.l < sideRect.xMin && window.r > sideRect.xMax)
                            {
                                Window w2 = new Window(sideRect.xMax, window.r, window.h);
                                m_intervalTree.InsertWindow(w2);

                                w2 = new Window(window.l, sideRect.xMin, window.h);
                                m_intervalTree.InsertWindow(w2);
                            }
                        }
                    }

                    // Insert current node coordinate into the (temp avl) tree
                    m_tempTreeL.Add(Mathf.Floor(sideRect.xMin), Mathf.Floor(sideRect.xMin));
                    m_tempTreeR.Add(Mathf.Floor(sideRect.xMax), Mathf.Floor(sideRect.xMax));
                }
                else
                {
                    // The new window starts at this block's bottom edge and is bounded by the
                    // nearest blocks that still cross that line, or by the floorplan.
                    Window w = new Window();
                    w.h = sideRect.yMax;

                    AVLTreeNode<float, float> n = null;
                    // If a key is missing, the error is logged and the event is skipped, so no
                    // window is inserted for this block.
                    if (m_tempTreeL.TryGetNode(Mathf.Floor(sideRect.xMin), out n))
                    {
                        w.l = NearestActiveSide(sideRect, true);

                        m_tempTreeL.Remove(Mathf.Floor(sideRect.xMin));
                    }
                    else
                    {
                        Logger.LogError("Unable to find key : " + sideRect.xMin + " in m_tempTreeL\n");
                        Logger.Log("m_tempTreeL content : " + m_tempTreeL + "\n");
                        continue;
                    }

                    if (m_tempTreeR.TryGetNode(Mathf.Floor(sideRect.xMax), out n))
                    {
                        w.r = NearestActiveSide(sideRect, false);

                        m_tempTreeR.Remove(Mathf.Floor(sideRect.xMax));
                    }
                    else
                    {
                        Logger.LogError("Unable to find key : " + sideRect.xMax + " in m_tempTreeR\n");
                        Logger.Log("m_tempTreeR content : " + m_tempTreeR + "\n");
                        continue;
                    }

                    m_intervalTree.InsertWindow(w);
                }
            }

            // The result is true only when a rectangle with positive area was found.
            return (merRect.width * merRect.height) > 0;
        }

        /// <summary>
        /// Nearest side, left or right of the block, of the blocks that the block's bottom side line crosses; else the floorplan's side.
        /// </summary>
        private float NearestActiveSide(Rect block, bool left)
        {
            // Only blocks whose vertical span strictly contains block.yMax count, so the
            // zero-height floor strip and blocks ending exactly on that line are ignored. For
            // example, a block at x 4 to 6 with its bottom at 8, and another at x 0 to 2 spanning
            // y 5 to 10, give a left side of 2.
            float side = left ? m_floorplanRect.xMin : m_floorplanRect.xMax;
            for (int i = 0; i < m_solidBlockRects.Count; i++)
            {
                Rect other = m_solidBlockRects[i];
                if (other.yMin < block.yMax && other.yMax > block.yMax)
                {
                    if (left && other.xMax <= block.xMin)
                    {
                        side = Mathf.Max(side, other.xMax);
                    }
                    else if (!left && other.xMin >= block.xMax)
                    {
                        side = Mathf.Min(side, other.xMin);
                    }
                }
            }
            return side;
        }
    }

    /// <summary>
    /// A window is an open horizontal interval from l to r whose upper edge sits at y = h in the
    /// downward y-axis.
    /// </summary>
    public class Window
    {
        public float l;
        public float r;
        public float h;

        public Window(float l, float r, float h)
        {
            this.l = l;
            this.r = r;
            this.h = h;

            // A reversed interval is logged but its values are stored as given.
            if (r < l)
            {
                Logger.LogError("Invalid window interval : [ " + l + ", " + r + " ]\n");
            }
        }

        public Window()
        {
            l = 0;
            r = 0;
            h = 0;
        }

        /**
        * Retrourn true if this interval intersect the interval delimited by [l, r], otherwise false.
        */
        public bool IntersectInterval(float l, float r)
        {
            // Both ends are included, so [0,3] and [3,5] count as intersecting.
            if (r < this.l || l > this.r)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return "( l: " + l + " r: " + r + " h: " + h + " )";
        }
    }



}
