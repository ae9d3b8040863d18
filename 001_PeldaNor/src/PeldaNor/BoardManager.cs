/*
 * Builds and resolves the bubble board through one shared ColoredSegmentedHexMap. GenerateBoard
 * picks the segments, offsets their cells into one grid and creates an ObjectFactory item for each
 * patterned cell. Shot bubbles come in through either OnAdd overload and are placed in a cell.
 * Resolve then pops the match group, runs queued bomb explosions and drops what came loose. Finish
 * then sends pop, result and pan events through FluxDispatcher<MKDispatcher>. m_Resolving makes an
 * OnExplode that arrives mid-pass only queue its exploder for the running pass, and m_FreeGoal
 * collects goal hits until Finish frees the goal once.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The Bubblezor board: lays the level's segments out on a flat-topped hex grid (the goal
    /// segment first, at column 0, then the current tier's segments, then the easier ones nearest
    /// the cannon), binds every shot bubble to a cell, pops groups of MinMatch or more of one
    /// colour, blows up around bombs, drops what lost its hold on the anchor column, frees the
    /// goal and pans the view to the last column still holding bubbles.
    /// </summary>
    public class BoardManager : MonoBehaviour
    {
        public HexSegmentData SegmentData;
        public Transform BoardRoot;
        /// <summary>
        /// Centre-to-edge distance of a cell; with the default 0.5, neighbouring centres lie 1.0
        /// apart.
        /// </summary>
        public float CellRadius = 0.5f;
        /// <summary>How many columns the view shows; the anchor column lies ten further back.</summary>
        public int NumSegmentsScreen = 16;
        /// <summary>How far the view's x stays left of the last column.</summary>
        public float ViewOffset = 6f;
        /// <summary>
        /// Also the bar each single-colour group must reach when a multicolour bubble is matched.
        /// </summary>
        public int MinMatch = 3;

        /// <summary>The colours (by index in the store's list) still in the columns on view.</summary>
        public Dictionary<int, Color> SegmentColorList { get; private set; }
        public ColoredSegmentedHexMap Map { get; private set; }
        public HexLayout Layout { get; private set; }
        public List<HexSegmentLayout> Segments { get; private set; }
        public GoalBubble Goal { get; private set; }
        public bool GoalFreed { get; private set; }

        /// <summary>
        /// The colour list passed to GenerateBoard; its indexes are the ones Map counts per column,
        /// and RefreshColors reads no index past its end.
        /// </summary>
        private List<Color> m_ColorList;
        /// <summary>
        /// Bubbles whose neighbours are popped as BOMB; handled first in, first out, and refilled
        /// while draining when a popped item queues another.
        /// </summary>
        private readonly Queue<IBubblezorItem> m_Explosions = new Queue<IBubblezorItem>();
        /// <summary>
        /// Set for a whole resolve pass, so a nested OnExplode only queues instead of starting a
        /// second pass.
        /// </summary>
        private bool m_Resolving;
        /// <summary>
        /// Once set it stays set; Finish frees the goal only while GoalFreed is false, so the goal
        /// is freed at most once.
        /// </summary>
        private bool m_FreeGoal;
        /// <summary>
        /// Starts at -1 so the first Pan dispatches, unless SegmentEnd is itself -1.
        /// </summary>
        private int m_LastPanEnd = -1;

        /// <summary>
        /// RefreshColors clears SegmentColorList, so GenerateBoard needs Awake to have run first.
        /// </summary>
        private void Awake()
        {
            SegmentColorList = new Dictionary<int, Color>();
            if (BoardRoot == null)
                BoardRoot = transform;
        }

        /// <summary>
        /// numSegCur segments use difficulty and the next numSegPrev use one step easier.
        /// </summary>
        public void GenerateBoard(int numSegCur, int numSegPrev, SegmentDifficulty difficulty, List<Color> colorList, string imageURL, Color familyColor)
        {
            m_ColorList = colorList;
            // A flat hex's centre-to-edge distance is size·√3/2, so the size is found from
            // CellRadius: 0.5 / 0.866 ≈ 0.577.
            var hexSize = CellRadius / (Mathf.Sqrt(3f) / 2f);
            Layout = new HexLayout(HexLayout.Flat, new Vector2(hexSize, hexSize), Vector2.zero);
            Map = new ColoredSegmentedHexMap(HexLayout.Flat, NumSegmentsScreen, colorList);
            Segments = PickSegments(numSegCur, numSegPrev, difficulty);

            // Segment k starts at column k * width; its rows shift by width / 2 per segment so the
            // rectangle of cells stays level (see SegmentLayoutManager.IsConnected).
            var width = SegmentData.SegmentWidth;
            var cells = new Dictionary<long, HexSegmentCell>();
            var hexes = new List<Hex>();
            for (int k = 0; k < Segments.Count; k++)
            {
                foreach (var cell in Segments[k].CellList)
                {
                    // Example with width 4: cell (1, 3) of segment 2 becomes hex (1 + 8, 3 − 4) =
                    // (9, −1); an odd width of 5 shifts rows by 2 per segment.
                    var hex = new Hex(cell.Q + k * width, cell.R - k * (width >> 1));
                    // When two segments claim one cell, the earlier segment keeps it.
                    if (cells.ContainsKey(hex.ID))
                        continue;
                    cells.Add(hex.ID, cell);
                    hexes.Add(hex);
                }
            }

            // Only hexes for which the pattern returns an item get a HexPatern entry, so cells
            // outside every segment stay empty.
            Map.ApplyPattern(new SegmentPattern(cells, colorList), hexes);
            foreach (var hex in hexes)
            {
                HexPanternItem item;
                if (Map.HexPatern.TryGetValue(hex.ID, out item))
                    CreateItem(item, imageURL);
            }

            // RefreshSegment must come first, as RefreshColors and Pan both read SegmentStart and
            // SegmentEnd.
            Map.RefreshSegment();
            RefreshColors();
            Pan();
        }

        private List<HexSegmentLayout> PickSegments(int numSegCur, int numSegPrev, SegmentDifficulty difficulty)
        {
            var result = new List<HexSegmentLayout>();
            HexSegmentLayout last = null;
            if (SegmentData.SegmentGoalList != null && SegmentData.SegmentGoalList.Count > 0)
            {
                // With no goal segment the list starts with a regular one, and the first
                // NextSegment has no predecessor to connect to.
                last = SegmentData.SegmentGoalList[Random.Range(0, SegmentData.SegmentGoalList.Count)];
                result.Add(last);
            }

            // One step below the current difficulty; EASY stays EASY.
            var prevDifficulty = difficulty > SegmentDifficulty.EASY ? difficulty - 1 : difficulty;
            for (int i = 0; i < numSegCur + numSegPrev; i++)
            {
                var next = NextSegment(last, i < numSegCur ? difficulty : prevDifficulty);
                // Only an empty SegmentList gives null, and then the board is just the goal
                // segment, if there is one.
                if (next == null)
                    break;
                result.Add(next);
                last = next;
            }
            return result;
        }

        /// <summary>
        /// A segment of the difficulty that connects to the last one; else any of the difficulty;
        /// else any segment.
        /// </summary>
        private HexSegmentLayout NextSegment(HexSegmentLayout last, SegmentDifficulty difficulty)
        {
            var list = SegmentData.SegmentList;
            if (list == null || list.Count == 0)
                return null;

            var candidates = new List<int>();
            // Connectable indexes outside the list are dropped, as are those of another
            // difficulty.
            if (last != null && last.ConnectableIndexes != null)
                candidates = last.ConnectableIndexes.FindAll(i => i >= 0 && i < list.Count && list[i].Difficulty == difficulty);
            if (candidates.Count == 0)
                for (int i = 0; i < list.Count; i++)
                    if (list[i].Difficulty == difficulty)
                        candidates.Add(i);
            if (candidates.Count == 0)
                for (int i = 0; i < list.Count; i++)
                    candidates.Add(i);

            // Random.Range with integers excludes its upper bound, so every candidate can be
            // picked.
            return list[candidates[Random.Range(0, candidates.Count)]];
        }

        private void CreateItem(HexPanternItem item, string imageURL)
        {
            Vector2 pos = HexLayout.HexToPixel(Layout, item.Hex);
            // A cell whose parameters are not a Color gets white.
            var color = item.Parameters is Color ? (Color)item.Parameters : Color.white;
            var type = item.Type;
            // Only the first GOAL cell creates the goal bubble; every later GOAL cell gets a
            // holder.
            if (type == BubbleItemType.GOAL && Goal != null)
                type = BubbleItemType.GOAL_HOLDER;

            // A null result leaves the cell patterned but without an item, and it is not added to
            // Map.
            var created = ObjectFactory.Instance.Create(type);
            if (created == null)
                return;
            created.transform.SetParent(BoardRoot, false);

            switch (type)
            {
                case BubbleItemType.COLORED:
                case BubbleItemType.COLORED_STAR:
                case BubbleItemType.COLORED_BOMB:
                case BubbleItemType.MORPH:
                    (created as ColoredBubble).Init(item.Hex, color, pos);
                    break;
                case BubbleItemType.BARRIER:
                    (created as BarrierBubble).Init(item.Hex, pos);
                    break;
                case BubbleItemType.MULTICOLOR:
                    (created as MulticolorBubble).Init(item.Hex, pos);
                    break;
                case BubbleItemType.GOAL:
                    Goal = created as GoalBubble;
                    Goal.Init(item.Hex, imageURL, pos);
                    break;
                case BubbleItemType.GOAL_HOLDER:
                    (created as GoalHolderBubble).Init(item.Hex, pos);
                    break;
            }
            Map.Add(item.Hex);
        }

        /// <summary>The shot bubble touched a fixed one: it takes the free cell beside it nearest to where it stopped.</summary>
        public void OnAdd(IBubblezorItem toucher, IBubblezorItem touched)
        {
            var item = toucher as BaseBubblezorItem;
            if (item == null || Map == null)
                return;
            // Layout positions are in BoardRoot's local space, so the stop point is converted
            // before comparing.
            var local = (Vector2)BoardRoot.InverseTransformPoint(item.transform.position);
            // FreeCellNear looks only at cells around the hex it is given, so when nothing was
            // touched, even a free cell under the stop point is passed over.
            var hex = touched != null && touched.Hex != null ? FreeCellNear(touched.Hex, local) : FreeCellNear(HexLayout.PixelToHex(Layout, local), local);
            Place(item, hex);
            Resolve(item);
        }

        /// <summary>The shot bubble met no bubble: it takes the cell where it stopped.</summary>
        public void OnAdd(IBubblezorItem toucher, Vector3 position)
        {
            var item = toucher as BaseBubblezorItem;
            if (item == null || Map == null)
                return;
            var local = (Vector2)BoardRoot.InverseTransformPoint(position);
            var hex = HexLayout.PixelToHex(Layout, local);
            // Here the cell under the stop point is kept when free, and only a taken one is
            // searched around.
            if (IsTaken(hex))
                hex = FreeCellNear(hex, local);
            Place(item, hex);
            Resolve(item);
        }

        /// <summary>
        /// Reaches Finish with shot false, so no BubbleAddResultEvent is sent; pops and panning
        /// still are.
        /// </summary>
        public void OnExplode(IBubblezorItem exploder)
        {
            m_Explosions.Enqueue(exploder);
            // With Map null the exploder stays queued for a later pass.
            if (m_Resolving || Map == null)
                return;

            m_Resolving = true;
            var popped = 0;
            RunExplosions(ref popped);
            var fallen = DropDisconnected();
            m_Resolving = false;
            Finish(popped, fallen, false);
        }

        private bool IsTaken(Hex hex)
        {
            // Looked up by ID, so the hex stored in Map is checked, not the object passed in; a
            // cell missing from HexMap counts as free.
            Hex stored;
            return Map.HexMap.TryGetValue(hex.ID, out stored) && stored.Item != null;
        }

        /// <summary>The free cell nearest to pos among the rings around hex (the first ring first).</summary>
        private Hex FreeCellNear(Hex hex, Vector2 pos)
        {
            // Searches ring by ring: depth 0 checks the 6 neighbours and depth 3 the 24 cells of
            // ring 4, 60 cells in all.
            var ring = new List<Hex> { hex };
            var seen = new HashSet<long> { hex.ID };
            for (int depth = 0; depth < 4; depth++)
            {
                Hex best = null;
                float bestDistance = float.MaxValue;
                var nextRing = new List<Hex>();
                foreach (var h in ring)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        var n = Hex.Neighbor(h, i);
                        // The seen set keeps overlapping neighbours of one ring from being checked
                        // twice.
                        if (!seen.Add(n.ID))
                            continue;
                        nextRing.Add(n);
                        // Taken cells still go into the next ring, so the search carries on past
                        // them.
                        if (IsTaken(n))
                            continue;
                        var d = ((Vector2)HexLayout.HexToPixel(Layout, n) - pos).sqrMagnitude;
                        if (d < bestDistance)
                        {
                            bestDistance = d;
                            best = n;
                        }
                    }
                }
                // Picks the nearest free cell of the first ring that has one, even where a cell in
                // a further ring would lie closer.
                if (best != null)
                    return best;
                ring = nextRing;
            }
            // Fallback when all four rings are full: the cell under pos, taken or not.
            return HexLayout.PixelToHex(Layout, pos);
        }

        private void Place(BaseBubblezorItem item, Hex hex)
        {
            // worldPositionStays false, then BindItemToHex sets the local position from the
            // layout.
            item.transform.SetParent(BoardRoot, false);
            item.BindItemToHex(hex, HexLayout.HexToPixel(Layout, hex));
            // Setting FIXED also turns the collider back on, making the bubble a target for later
            // shots.
            if (item.State != BubbleState.FIXED)
                item.SetState(BubbleState.FIXED);
            // Bound first, so the hex already carries its item when Map registers it.
            Map.Add(hex);
        }

        private void Resolve(BaseBubblezorItem shot)
        {
            m_Resolving = true;
            var popped = 0;
            var group = MatchGroup(shot.Hex);
            // The group includes the shot; with MinMatch 3, a red shot beside two connected reds
            // pops all three.
            if (group.Count >= MinMatch)
            {
                foreach (var hex in group)
                    Pop(hex, ExplosionType.MATCH, ref popped);
            }
            // Drains whatever the match pops queued through DoSpecial, as well as anything queued
            // before.
            RunExplosions(ref popped);
            var fallen = DropDisconnected();
            m_Resolving = false;
            Finish(popped, fallen, true);
        }

        private void Finish(int popped, int fallen, bool shot)
        {
            if (popped > 0)
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubblePopEvent { Count = popped });
            if (shot)
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubbleAddResultEvent { PopNum = popped, DisconnectNum = fallen });
            Pan();
            // Runs after the events and the pan, once the whole pass has settled.
            if (m_FreeGoal && !GoalFreed)
                FreeGoal();
        }

        /// <summary>
        /// The group of the colour of the item at start, through neighbours of that colour and
        /// multicolour bubbles; a multicolour bubble at start joins every group around it that is
        /// big enough.
        /// </summary>
        public List<Hex> MatchGroup(Hex start)
        {
            var result = new List<Hex>();
            if (start == null || start.Item == null)
                return result;

            // A multicolour start floods once per coloured neighbour; example: a red group of 3
            // and a blue group of 2 including the start pop only the reds.
            if (start.Item is MulticolorBubble)
            {
                var ids = new HashSet<long>();
                foreach (var n in Map.GetNeighbours(start).Values)
                {
                    var colored = n.Item as ColoredBubble;
                    if (colored == null)
                        continue;
                    var group = Flood(start, colored.Color);
                    if (group.Count < MinMatch)
                        continue;
                    foreach (var h in group)
                        if (ids.Add(h.ID))
                            result.Add(h);
                }
                return result;
            }

            // A start that is neither coloured nor multicolour, such as a barrier or goal, gives
            // an empty group.
            var bubble = start.Item as ColoredBubble;
            return bubble != null ? Flood(start, bubble.Color) : result;
        }

        /// <summary>
        /// Breadth-first search from start; the start is always included whatever its item, and
        /// multicolour bubbles join any colour and carry the search on.
        /// </summary>
        private List<Hex> Flood(Hex start, Color color)
        {
            var result = new List<Hex>();
            var seen = new HashSet<long> { start.ID };
            var open = new Queue<Hex>();
            open.Enqueue(start);
            while (open.Count > 0)
            {
                var hex = open.Dequeue();
                result.Add(hex);
                foreach (var n in Map.GetNeighbours(hex).Values)
                {
                    if (seen.Contains(n.ID) || !Matches(n.Item, color))
                        continue;
                    seen.Add(n.ID);
                    open.Enqueue(n);
                }
            }
            return result;
        }

        private static bool Matches(IBubblezorItem item, Color color)
        {
            if (item is MulticolorBubble)
                return true;
            var colored = item as ColoredBubble;
            // Colours must be exactly equal; nearly matching values do not join.
            return colored != null && colored.Color.Equals(color);
        }

        private void Pop(Hex hex, ExplosionType exp, ref int popped)
        {
            var item = hex.Item;
            // Empty cells and cells already removed from Map are skipped, so overlapping matches
            // and explosions count each item once.
            if (item == null || !Map.HexMap.ContainsKey(hex.ID))
                return;

            // Goal parts are never popped; hitting one only marks the goal to be freed.
            if (IsGoalPart(item))
            {
                m_FreeGoal = true;
                return;
            }
            // A pop beside the goal frees it.
            foreach (var n in Map.GetNeighbours(hex).Values)
                if (IsGoalPart(n.Item))
                    m_FreeGoal = true;

            // Removed and cleared before DoSpecial, so a nested pop or explosion finds the cell
            // empty and skips it.
            Map.Remove(hex);
            hex.Item = null;
            popped++;
            // DoSpecial runs while m_Resolving is set, so any OnExplode it calls only queues.
            item.DoSpecial();
            item.Recycle(exp);
        }

        private void RunExplosions(ref int popped)
        {
            while (m_Explosions.Count > 0)
            {
                var exploder = m_Explosions.Dequeue();
                // An item's Hex is cleared only after its recycle delay, so a bubble just popped
                // still finds its neighbours here.
                if (exploder.Hex == null)
                    continue;
                foreach (var n in Map.GetNeighbours(exploder.Hex).Values)
                    Pop(n, ExplosionType.BOMB, ref popped);
            }
        }

        /// <summary>Everything no longer held by the anchor column falls; the goal falling frees it.</summary>
        private int DropDisconnected()
        {
            // Returns only the count of items that fell; goal parts are flagged instead of
            // counted.
            var fallen = 0;
            // A shot may have opened a new last column.
            Map.RefreshSegment();
            foreach (var hex in Map.GetDisconnected())
            {
                var item = hex.Item;
                if (item == null)
                    continue;
                // The goal does not fall with the rest; losing its hold marks it to be freed.
                if (IsGoalPart(item))
                {
                    m_FreeGoal = true;
                    continue;
                }
                Map.Remove(hex);
                hex.Item = null;
                fallen++;
                item.Recycle(ExplosionType.DISCONNECT);
            }
            // Refreshed again after the removals so the columns and colours reflect the items that
            // fell.
            Map.RefreshSegment();
            RefreshColors();
            return fallen;
        }

        private static bool IsGoalPart(IBubblezorItem item)
        {
            return item != null && (item.Type == BubbleItemType.GOAL || item.Type == BubbleItemType.GOAL_HOLDER);
        }

        private void FreeGoal()
        {
            GoalFreed = true;
            // Parts are collected first so Map.Remove does not run while HexMap is being
            // enumerated.
            var parts = new List<Hex>();
            foreach (var hex in Map.HexMap.Values)
                if (IsGoalPart(hex.Item))
                    parts.Add(hex);
            foreach (var hex in parts)
            {
                var item = hex.Item;
                Map.Remove(hex);
                hex.Item = null;
                item.Recycle(ExplosionType.MATCH);
            }
            Map.RefreshSegment();
            RefreshColors();
            // Called after every part has been removed and recycled.
            if (Goal != null)
                Goal.DoSpecial();
        }

        private void RefreshColors()
        {
            SegmentColorList.Clear();
            foreach (var row in Map.SegmentColorList)
            {
                // Only columns from SegmentStart to SegmentEnd count; colours held only in other
                // columns drop out of the list.
                if (row.Key < Map.SegmentStart || row.Key > Map.SegmentEnd)
                    continue;
                // Example: counts [0, 2, 1] with colours [red, green, blue] list green and blue.
                for (int i = 0; i < row.Value.Count && i < m_ColorList.Count; i++)
                    if (row.Value[i] > 0)
                        SegmentColorList[i] = m_ColorList[i];
            }
        }

        /// <summary>Moves the view when the last column holding bubbles changed.</summary>
        private void Pan()
        {
            var end = Map.SegmentEnd;
            if (end == m_LastPanEnd)
                return;
            m_LastPanEnd = end;
            // Example: last column at world x 20 with ViewOffset 6 gives 14; a column at x 4 is
            // clamped to 0.
            var x = BoardRoot.TransformPoint(HexLayout.HexToPixel(Layout, new Hex(end, 0))).x - ViewOffset;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubblePanEvent { SegmentEnd = end, NewX = Mathf.Max(0f, x) });
        }

        /// <summary>Lays out the level's cells: a segment cell's item and colour (ID 0 picks one at random).</summary>
        private class SegmentPattern : IHexPattern
        {
            private readonly Dictionary<long, HexSegmentCell> m_Cells;
            private readonly List<Color> m_Colors;

            public SegmentPattern(Dictionary<long, HexSegmentCell> cells, List<Color> colors)
            {
                m_Cells = cells;
                m_Colors = colors;
            }

            public HexPanternItem? Evaluate(Hex hex)
            {
                HexSegmentCell cell;
                // Cells outside every segment get no item.
                if (!m_Cells.TryGetValue(hex.ID, out cell))
                    return null;
                var id = cell.RestrictionColorID;
                // IDs wrap through the list: with 3 colours, ID 5 picks index (5 − 1) % 3 = 1;
                // negative IDs also pick at random.
                var color = id > 0 ? m_Colors[(id - 1) % m_Colors.Count] : m_Colors[Random.Range(0, m_Colors.Count)];
                return new HexPanternItem(hex, cell.Restriction, color);
            }
        }
    }
}
