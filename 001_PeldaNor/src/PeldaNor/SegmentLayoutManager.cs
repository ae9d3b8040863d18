/*
 * Editor scene for authoring the hex-grid segments stored in a HexSegmentData asset, with tools to
 * generate random segments and to work out which segments can follow one another. Start builds a
 * flat-top hex layout, creates one clickable edit cell per grid position and indexes the cells by
 * hex ID. LoadLayout, Clear and GenerateSegmentData all rely on that index and on the same
 * column-by-column row ranges. Clicks in Update paint or delete the clicked cell with the current
 * tool and colour, while the slider and the goal toggle choose which stored layout is shown.
 * CalculateConnections rebuilds each layout's list of compatible next segments from matching edge
 * columns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace PeldaNor
{
    public class SegmentLayoutManager : MonoBehaviour
    {
        // Assets
        public HexSegmentData SData;
        public EditCellItem CellEditPrefab;
        public Transform Root;
        public float CellRadius = 0.5f;
        public List<Color> ColorList;

        public Sprite ColoredSprite;
        public Sprite StarSprite;
        public Sprite BarrierSprite;
        public Sprite GoalSprite;
        public Sprite DeleteSprite;

        public Toggle GoalEditMode;
        public Text IndexText;
        public Text DifficultyText;
        public Slider SegmentSlider;
        public Image CurToolImg;
        public Image CurColorImg;
        public int m_SegmentIndex;
        public ToggleGroup DifficultyToggle;

        private HexLayout m_Layout;
        private Dictionary<long, EditCellItem> m_HexEditMap;
        /// <summary>
        /// Every hex ID in the grid, used by GenTree to keep generated paths inside the grid.
        /// </summary>
        private List<long> m_HexIDMap;

        //Layout specifics
        public int Height = 7;
        public int Width = 8;

        //Editor configurations
        private TypeTool m_CurTool;
        private ColorType m_CurColor;

        void Start()
        {
            if (SData == null)
            {
                Debug.LogError("SegmentList is null, create one and assign it.");
                return;
            }

            // Divides CellRadius by √3/2, the ratio of a hexagon's inner radius to its corner
            // radius: 0.5 gives about 0.577.
            var geoHeight = CellRadius / (Mathf.Sqrt(3f) / 2f);
            // The origin is shifted by half of Width less one, which is 3.5 for Width 8.
            var zOffset = (Width - 1) * 0.5f;

            m_Layout = new HexLayout(HexLayout.Flat, new Vector2(geoHeight, geoHeight), new Vector2(0, -zOffset));

            if (SData.SegmentList == null)
            {
                SData.SegmentList = new List<HexSegmentLayout>();
            }

            SData.SegmentHeight = Height;
            SData.SegmentWidth = Width;

            GenMap();

            m_CurColor = ColorType.RANDOM;
            m_CurTool = TypeTool.COLORED;

            UpdateSelectedToolView();
            // Also shows layout 0 of the current list through OnSlideChange.
            ToggleGoalListView();
        }

        private void GenMap()
        {
            Hex hex;
            Vector3 p;
            m_HexIDMap = new List<long>();
            m_HexEditMap = new Dictionary<long, EditCellItem>();

            for (int i = 0; i < Width; i++)
            {
                // Axial rows are offset by half the column index so the grid forms a rectangle,
                // and odd columns begin one r value earlier and hold one extra cell. With Height 7
                // and Width 8, column 0 spans r 0 to 6, column 1 spans −1 to 6 and column 2 spans
                // −1 to 5, giving 60 cells in all.
                int ii = i >> 1;
                int r_oShift = (i % 2 == 0) ? 0 : 1;

                for (int j = -ii - r_oShift; j < Height - ii; j++)
                {
                    hex = new Hex(i, j);
                    m_HexIDMap.Add(hex.ID);
                    p = HexLayout.HexToPixel(m_Layout, hex);

                    EditCellItem cell = Instantiate(CellEditPrefab) as EditCellItem;
                    cell.Init(i, j, hex.ID, this);
                    cell.transform.SetParent(Root, false);
                    cell.transform.localPosition = p;

                    // Indexed by the same hex ID that LoadLayout rebuilds with Hex.HexToHash, so
                    // the two hashes must agree. Changing Width or Height after Start leaves
                    // positions without an entry.
                    m_HexEditMap.Add(hex.ID, cell);
                }
            }
        }

        /// <summary>
        /// Shows the layout at m_SegmentIndex from the goal list or the normal list, following the
        /// goal toggle; the index must lie within that list.
        /// </summary>
        public void LoadLayout()
        {
            HexSegmentLayout layout;

            if (GoalEditMode.isOn)
            {
                layout = SData.SegmentGoalList[m_SegmentIndex];
            }
            else
            {
                layout = SData.SegmentList[m_SegmentIndex];
            }

            for (int i = 0; i < Width; i++)
            {
                int ii = i >> 1;
                int r_oShift = (i % 2 == 0) ? 0 : 1;

                for (int j = -ii - r_oShift; j < Height - ii; j++)
                {
                    long hexID = Hex.HexToHash(i, j);
                    // Grid positions that the layout does not store are handed to SetCell as null.
                    var cell = layout.CellList.Find(c => c.ID == hexID);
                    m_HexEditMap[hexID].SetCell(cell);
                }
            }
        }

        public void Clear()
        {
            for (int i = 0; i < Width; i++)
            {
                int ii = i >> 1;
                int r_oShift = (i % 2 == 0) ? 0 : 1;

                for (int j = -ii - r_oShift; j < Height - ii; j++)
                {
                    Hex hex = new Hex(i, j);
                    m_HexEditMap[hex.ID].SetDeleted();
                }
            }
        }

        public void ResetLayout()
        {
            foreach (KeyValuePair<long, EditCellItem> pair in m_HexEditMap)
            {
                pair.Value.Reset();
            }
        }

        void Update()
        {
            // While the goal tool is picked outside goal edit mode, clicks are ignored.
            if (m_CurTool == TypeTool.GOAL && !GoalEditMode.isOn)
            {
                return;
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A zero-direction 2D raycast returns the collider under the released pointer.
                Vector2 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                var hit = Physics2D.Raycast(p, Vector2.zero);

                if (hit.collider != null)
                {
                    GameObject node = hit.transform.gameObject;
                    EditCellItem editCell = node.GetComponent<EditCellItem>();

                    if (editCell != null)
                    {
                        if (m_CurTool != TypeTool.DELETE)
                        {
                            // The colored tool has no case of its own and falls through to a plain
                            // coloured bubble; the current colour is passed along as its integer
                            // value.
                            BubbleItemType b = BubbleItemType.COLORED;
                            switch (m_CurTool)
                            {
                                case TypeTool.STAR:
                                    b = BubbleItemType.COLORED_STAR;
                                    break;
                                case TypeTool.BARRIER:
                                    b = BubbleItemType.BARRIER;
                                    break;
                                case TypeTool.GOAL:
                                    b = BubbleItemType.GOAL;
                                    break;
                            }

                            editCell.ChangeCell(b, (int)m_CurColor);
                        }
                        else
                        {
                            editCell.SetDeleted();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Takes the integer value of a TypeTool; picking the current tool again does nothing.
        /// </summary>
        public void SelectTool(int toolType)
        {
            if (((int)m_CurTool) == toolType)
            {
                return;
            }
            m_CurTool = (TypeTool)toolType;
            UpdateSelectedToolView();
        }

        public void SelectColor(int colorType)
        {
            if ((int)m_CurColor == colorType)
            {
                return;
            }

            m_CurColor = (ColorType)colorType;
            UpdateSelectedToolView();
        }

        private void UpdateSelectedToolView()
        {
            switch (m_CurTool)
            {
                case TypeTool.COLORED:
                    CurToolImg.sprite = ColoredSprite;
                    break;
                case TypeTool.GOAL:
                    CurToolImg.sprite = GoalSprite;
                    break;
                case TypeTool.STAR:
                    CurToolImg.sprite = StarSprite;
                    break;
                case TypeTool.DELETE:
                    CurToolImg.sprite = DeleteSprite;
                    break;
                default:
                    break;
            }

            // Colour value 0 shows yellow; any other value n shows ColorList[n − 1], so ColorList
            // needs an entry for every non-zero colour.
            if ((int)m_CurColor != 0)
            {
                var cindex = (int)m_CurColor - 1;
                this.CurColorImg.color = this.ColorList[cindex];
            }
            else
            {
                this.CurColorImg.color = Color.yellow;
            }
        }

        /// <summary>
        /// Builds a random path of cells from a random row of column 0 across to the last column.
        /// Each cell then gets a colour and a bubble type tuned by the layout's difficulty and is
        /// appended to sLayout.CellList.
        /// </summary>
        void GenerateSegmentData(HexSegmentLayout sLayout)
        {
            var hexMap = new Dictionary<long, HexSegmentCell>();

            bool limit = false;
            var sR = Random.Range(0, Height);
            var sCell = new HexSegmentCell { ID = Hex.HexToHash(0, sR), Q = 0, R = sR };
            hexMap.Add(sCell.ID, sCell);

            // hexMap persists across passes, so each GenTree pass only adds cells, until one of
            // them reaches column Width − 1.
            do
            {
                limit = GenTree(hexMap, sCell, limit);
            } while (!limit);

            var bar_Count = 0;
            var star_Count = 0;
            var bar_Max = 5;
            // Defaults, used for any difficulty other than easy or medium: up to 5 barriers,
            // colour IDs 0–4, and a 70% chance per cell of picking a new colour.
            var colID_Min = 0;
            var chance_OtherResU = 7f;
            var colID = 1;


            // Easy drops barriers and colour 0 and changes colour 25% of the time; medium allows 3
            // barriers and a 50% change rate.
            if (sLayout.Difficulty == SegmentDifficulty.EASY)
            {
                bar_Max = 0;
                colID_Min = 1;
                chance_OtherResU = 2.5f;
            }
            else if (sLayout.Difficulty == SegmentDifficulty.MEDIUM)
            {
                bar_Max = 3;
                colID_Min = 1;
                chance_OtherResU = 5f;
            }

            foreach (KeyValuePair<long, HexSegmentCell> pair in hexMap)
            {
                var r_Prop = Random.Range(0f, 9f);

                // colID carries over between cells, so a colour repeats until a roll picks a new
                // one from colID_Min to 4.
                if (Random.Range(0f, 10f) < chance_OtherResU)
                {
                    colID = Random.Range(colID_Min, 5);
                }

                pair.Value.RestrictionColorID = colID;

                // Barriers and stars never go in columns 0–2. A roll of at most 1 out of 0–9 makes
                // a barrier until bar_Max is reached, and the remaining rolls below 3 can place at
                // most one star per segment.
                if (r_Prop <= 1f && bar_Count < bar_Max && pair.Value.Q > 2)
                {
                    pair.Value.Restriction = BubbleItemType.BARRIER;
                    bar_Count++;
                }
                else if (r_Prop < 3f && star_Count < 1 && pair.Value.Q > 2)
                {
                    pair.Value.Restriction = BubbleItemType.COLORED_STAR;
                    star_Count += 1;
                }
                else
                {
                    pair.Value.Restriction = BubbleItemType.COLORED;
                }

                sLayout.CellList.Add(pair.Value);
            }
        }

        /// <summary>
        /// Recursive random walk: from curCell it gathers in-grid neighbours that are not yet used,
        /// then repeatedly picks one at random. When a 0–9 roll is at most chance, the pick is
        /// added and the walk recurses from it. limit turns true once any cell reaches column Width
        /// − 1 and is passed down and back up; after that, growth is much less likely.
        /// </summary>
        bool GenTree(Dictionary<long, HexSegmentCell> hexMap, HexSegmentCell curCell, bool limit)
        {
            Hex hex = new Hex(curCell.Q, curCell.R);
            List<Hex> list = new List<Hex>();

            for (int i = 0; i < 6; i++)
            {
                var nHex = Hex.Neighbor(hex, i);
                if (m_HexIDMap.Contains(nHex.ID) && !hexMap.ContainsKey(nHex.ID))
                {
                    list.Add(nHex);
                }
            }

            // Before the edge is reached, the first pick passes unless it leads leftward, where 10
            // − 4 = 6 gives a 70% chance.
            var chance = 0;

            if (limit)
            {
                chance = 1;
            }
            else
            {
                chance = 10;
            }

            // list.Count is read on every pass and shrinks with each accepted pick; a rejected
            // pick stays in the list and can be drawn again.
            for (int i = 0; i < list.Count; i++)
            {
                var rIndex = Random.Range(0, list.Count);
                var pHex = list[rIndex];

                var v = 0;

                // Rightward moves are favoured and leftward ones penalised. Before the edge, a
                // later pick always passes if rightward (0 + 10), passes one time in ten if in the
                // same column, and never passes if leftward.
                if (pHex.q > curCell.Q && !limit)
                {
                    v = 10;
                }
                else if (pHex.q > curCell.Q)
                {
                    v = 4;
                }
                else if (pHex.q < curCell.Q)
                {
                    v = -4;
                }

                chance += v;

                if (Random.Range(0, 10) <= chance)
                {
                    list.RemoveAt(rIndex);
                    // The deeper recursion may already have added this hex, in which case it is
                    // skipped.
                    if (hexMap.ContainsKey(pHex.ID))
                    {
                        continue;
                    }

                    var curTree = new HexSegmentCell { ID = pHex.ID, Q = pHex.q, R = pHex.r };

                    hexMap.Add(pHex.ID, curTree);

                    limit = GenTree(hexMap, curTree, limit);

                    // Reaching the last column sets limit, which also ends the do-while in
                    // GenerateSegmentData.
                    if (((int)pHex.q) == (Width - 1))
                    {
                        limit = true;
                    }
                }

                // Without limit, chance restarts at 0 for the next pick; with limit it only drops
                // by 5 each pass, so picks quickly become unlikely.
                if (!limit)
                {
                    chance = 0;
                }
                else
                {
                    chance -= 5;
                }
            }

            return limit;
        }

        /// <summary>
        /// Rebuilds every ConnectableIndexes list from scratch. Each normal layout lists the other
        /// normal layouts that can follow it, never itself. Each goal layout lists the normal
        /// layouts that can follow it, and normal layouts never list goals.
        /// </summary>
        public void CalculateConnections()
        {
            Debug.Log("Clearing old connections... ");
            for (int i = 0; i < SData.SegmentList.Count; i++)
            {
                SData.SegmentList[i].ConnectableIndexes.Clear();
            }
            for (int i = 0; i < SData.SegmentGoalList.Count; i++)
            {
                SData.SegmentGoalList[i].ConnectableIndexes.Clear();
            }
            Debug.Log("Calculating connections... ");
            for (int i = 0; i < SData.SegmentList.Count; i++)
            {
                var layout = SData.SegmentList[i];
                // Each unordered pair is visited once and tested in both directions: for layouts 2
                // and 5, the first test may add 5 to layout 2, and the second may add 2 to layout
                // 5.
                for (int j = i + 1; j < SData.SegmentList.Count; j++)
                {
                    var otherLayout = SData.SegmentList[j];
                    if (IsConnected(layout, otherLayout))
                    {
                        layout.ConnectableIndexes.Add(j);
                    }
                    if (IsConnected(otherLayout, layout))
                    {
                        otherLayout.ConnectableIndexes.Add(i);
                    }
                }
            }
            for (int i = 0; i < SData.SegmentGoalList.Count; i++)
            {
                var layout = SData.SegmentGoalList[i];
                for (int j = 0; j < SData.SegmentList.Count; j++)
                {
                    var otherLayout = SData.SegmentList[j];
                    if (IsConnected(layout, otherLayout))
                    {
                        layout.ConnectableIndexes.Add(j);
                    }
                }
            }

            Debug.Log("Calculating connections... done!");
        }

        /// <summary>
        /// True when any cell in a's last column touches any cell in b's first column once b is
        /// placed directly to the right of a.
        /// </summary>
        private bool IsConnected(HexSegmentLayout a, HexSegmentLayout b)
        {
            var a_Last = a.CellList.FindAll(cell => cell.Q == (Width - 1));
            var b_First = b.CellList.FindAll(cell => cell.Q == 0);
            // b's column 0 sits at grid column Width, whose rows are offset by Width >> 1, as ii
            // is in GenMap. With Width 8, b's row 0 becomes r = −4. The shift holds for an even
            // Width, where column Width has the same parity as column 0.
            var oShift = Width >> 1;

            for (int i = 0; i < a_Last.Count; i++)
            {
                for (int j = 0; j < b_First.Count; j++)
                {
                    if (Hex.AreNeighbors(a_Last[i].Q, a_Last[i].R, a_Last[i].Q + 1, b_First[j].R - oShift))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears only the normal list; goal layouts stay.
        /// </summary>
        public void ResetList()
        {
            SData.SegmentList.Clear();
        }

        public void ToggleGoalListView()
        {
            if (GoalEditMode.isOn)
            {
                // An empty list gives maxValue −1, which OnSlideChange treats as nothing to load.
                SegmentSlider.maxValue = SData.SegmentGoalList.Count - 1;
            }
            else
            {
                SegmentSlider.maxValue = SData.SegmentList.Count - 1;
            }
            SegmentSlider.value = 0;
            IndexText.text = "1";

            OnSlideChange();
        }

        public void OnSlideChange()
        {
            m_SegmentIndex = (int)SegmentSlider.value;
            IndexText.text = (m_SegmentIndex + 1).ToString();

            // Nothing loads while maxValue is below 0, so an empty list shows no layout.
            if (SegmentSlider.maxValue >= 0)
            {
                LoadLayout();
                SetDiffText();
            }
        }

        private void SetDiffText()
        {
            List<HexSegmentLayout> layoutList;
            if (GoalEditMode.isOn)
            {
                layoutList = SData.SegmentGoalList;
            }
            else
            {
                layoutList = SData.SegmentList;
            }

            // An index outside the list shows an empty difficulty text.
            if (m_SegmentIndex >= 0 && m_SegmentIndex < layoutList.Count)
            {
                this.DifficultyText.text = layoutList[m_SegmentIndex].Difficulty.ToString();
            }
            else
            {
                this.DifficultyText.text = "";
            }
        }

        /// <summary>
        /// Recomputes the slider range for the current list; goLast moves the slider to the final
        /// layout.
        /// </summary>
        private void RefreshSlider(bool goLast = false)
        {
            if (GoalEditMode.isOn)
            {
                SegmentSlider.maxValue = SData.SegmentGoalList.Count - 1;
            }
            else
            {
                SegmentSlider.maxValue = SData.SegmentList.Count - 1;
            }

            if (goLast)
            {
                SegmentSlider.value = SegmentSlider.maxValue;
            }
        }

    }
}
