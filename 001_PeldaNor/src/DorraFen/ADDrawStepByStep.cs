/*
 * Turns a player's line drawings into a finished figure built from steps, in one of three modes
 * chosen by Type. PreProcessSheet first computes each ADStep's reference contour. ProcessDraw then
 * renders each new line alone through the print camera and extracts its contour. Depending on the
 * mode, it scores the line against the current step, scores it against all steps, or only stores
 * it. When the last step is drawn, or the done button is pressed in UnlimitedSteps,
 * AssembleDrawing matches lines to steps, colors them by score, parents them under a result object
 * and dispatches ADDrawingComplete. IsDone, _currentStep and the per-step DrawnSteps lists are
 * shared by these paths and cleared by ResetSheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using OpenCvSharp;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;

namespace DorraFen
{
    public class ADDrawStepByStep : ADSheet
    {
        // PUBLIC
        public string Name;
        public StepByStepType Type;
        public Texture2D Final;
        public GameObject Skeleton;
        public ADStep[] _AdSteps;
        public RuntimeAnimatorController ResultAnimator;
        public Color GoodMatchColor;
        public Color NearGoodMatchColor;
        public Color BadMatchColor;
        public Color FinalColor;
        public RawImage[] DebugImage;
        public Text[] DebugText;
        public bool Repeatable;
        public bool IsDone { get; private set; }
        /// <summary>
        /// Indexes _steps, which Awake fills only when HelperPosition is Center; otherwise _steps
        /// stays null.
        /// </summary>
        public override Sprite CurrentStepImg { get { return _steps[_currentStep]; } }
        public override Sprite FinalSprite { get { return _final; } }

        // PRIVATE
        private bool _classifying = false;
        /// <summary>
        /// In StepByStep this is the next step to draw; in LimitedSteps it counts drawings and
        /// selects the row of _multiStepClassification being filled.
        /// </summary>
        private int _currentStep;
        private ADPrintCamera _printCamera;
        /// <summary>
        /// LimitedSteps only: one row per drawing and one column per step, holding that drawing's
        /// score against each step.
        /// </summary>
        private List<float[]> _multiStepClassification;
        /// <summary>
        /// Lines kept until assembly in LimitedSteps and UnlimitedSteps; in UnlimitedSteps with
        /// evaluation, _contours[i] is the contour of _lineRenderers[i].
        /// </summary>
        private List<LineRenderer> _lineRenderers;
        private List<Point[]> _contours;
        private GameObject _result;
        /// <summary>
        /// Set once PreProcessSheet has computed every step contour; assembly started by the done
        /// button waits on it.
        /// </summary>
        private bool _processed = false;
        /// <summary>
        /// Tracks the last Show call; preprocessing pauses while it is false.
        /// </summary>
        private bool _active = false;

        private Sprite _final;
        private Sprite[] _steps;

        // ****************************************************************************************************************
        //  PUBLIC FUNCTIONS
        // ****************************************************************************************************************
        public override void Show(bool b)
        {
            base.Show(b);
            _active = b;

            // Only a finished result needs handling here: its ADFreezeMoving components are
            // removed and, when Repeatable, it is hidden again on the next freeze.
            if (!IsDone || _result == null) return;

            foreach (ADFreezeMoving agent in _result.GetComponentsInChildren<ADFreezeMoving>())
            {
                Destroy(agent);
            }

            if (Repeatable) { StartCoroutine(HideResultOnClick(false)); }

            _classifying = false;
        }

        public override bool ShowDoneButton()
        {
            return Type == StepByStepType.UnlimitedSteps && !IsDone && !_classifying;
        }

        public override IEnumerator PreProcessSheet()
        {
            // Before each step, this waits until the sheet is shown and ADFreezeMoving.Freeze is
            // clear, then yields to that step's contour computation.
            foreach (var step in _AdSteps)
            {
                while (!_active || ADFreezeMoving.Freeze) yield return new WaitForEndOfFrame();
                yield return step.ComputeContour(Type == StepByStepType.UnlimitedSteps);
            }

            _processed = true;
        }

        public override void ProcessDraw(ref LineRenderer lineRenderer)
        {
            // A new line after completion starts a fresh drawing, so the finished result and all
            // stored data are cleared first.
            if (IsDone) ResetSheet();

            AddGameObject(lineRenderer.gameObject);
            // StepByStep keeps its line in the step's DrawnSteps instead, so only the other modes
            // collect lines here.
            if (Type != StepByStepType.StepByStep) _lineRenderers.Add(lineRenderer);

            if (_printCamera == null) _printCamera = FluxBaseMonoBehaviourStore<ADStore>.Instance.PrintCamera;

            // The line sits on the print camera's layer only for this render, so the captured Mat
            // holds just this line; its own layer is restored afterwards.
            var layer = lineRenderer.gameObject.layer;
            lineRenderer.gameObject.layer = _printCamera.TargetLayer;
            Mat printMat = _printCamera.PrintObjectToTexture(false);
            lineRenderer.gameObject.layer = layer;

            Point[] drawingContour;
            if (FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
            {
                ADShapeEvaluator.RetrieveContour(ref printMat, out drawingContour);
                // UnlimitedSteps defers all scoring to AssembleDrawing and only stores the
                // contour; returning here also leaves _currentStep unchanged.
                if (Type == StepByStepType.UnlimitedSteps)
                {
                    _contours.Add(drawingContour);
                    return;
                }
            }
            else
            {
                // Without evaluation there is no contour, and lines are later colored uniformly
                // with FinalColor.
                drawingContour = null;
            }

            // StepByStep scores the line against the current step only; the other modes score it
            // against every step, so i is a step index in LimitedSteps.
            var stepsToEvaluate = Type == StepByStepType.StepByStep ? new[] { _AdSteps[_currentStep] } : _AdSteps;

            // A new row is added per drawing. Assembly runs once the drawing count reaches the
            // step count, so the matrix is then square, steps by steps.
            if (Type == StepByStepType.LimitedSteps) _multiStepClassification.Add(new float[_AdSteps.Length]); // only used in limitedSteps
            Point[] drawingConvexHull = null;
            for (int i = 0; i < stepsToEvaluate.Length; i++)
            {
                var currentStep = stepsToEvaluate[i];

                Point[] drawingEdges;
                if (FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
                {
                    if (currentStep.CompareCovexHull)
                    {
                        // The hull is computed at most once per line and reused by every step that
                        // compares hulls.
                        if (drawingConvexHull == null) drawingConvexHull = Cv2.ConvexHull(drawingContour);
                        drawingEdges = drawingConvexHull;
                    }
                    else
                    {
                        drawingEdges = drawingContour;
                    }
                }
                else
                {
                    drawingEdges = null;
                }

                if (Type == StepByStepType.StepByStep)
                {
                    // Redrawing a step replaces it: earlier lines for this step are destroyed, so
                    // only the newest one is kept.
                    foreach (var drawing in currentStep.DrawnSteps)
                    {
                        Destroy(drawing);
                    }
                    currentStep.DrawnSteps.Clear();
                    currentStep.DrawnSteps.Add(lineRenderer);
                }

                if (FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
                {
                    var classification = currentStep.Classify(ref drawingEdges, true, out printMat);

                    switch (Type)
                    {
                        case StepByStepType.UnlimitedSteps:
                            break;
                        case StepByStepType.StepByStep:
                            ChangeLineColors(ref lineRenderer, classification);
                            break;
                        case StepByStepType.LimitedSteps:
                            // The row is the drawing (_currentStep) and the column is step i; the
                            // row was added above for this same call.
                            _multiStepClassification[_currentStep][i] = classification;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Skips the non-evaluation switch below.
                    continue;
                }

                switch (Type)
                {
                    case StepByStepType.LimitedSteps:
                    case StepByStepType.UnlimitedSteps:
                        break;
                    case StepByStepType.StepByStep:
                        // The value 100 has no effect here, because with evaluation off
                        // ChangeLineColors uses FinalColor.
                        ChangeLineColors(ref lineRenderer, 100);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // In UnlimitedSteps without evaluation, the counter still rises but never triggers
            // assembly; that mode finishes through the done button.
            _currentStep++;
            if (Type != StepByStepType.UnlimitedSteps && _currentStep >= _AdSteps.Length)
            {
                Debug.Log("Finish Step Drawing");
                AssembleDrawing();
            }
        }

        public override bool EnableDrawingManager()
        {
            // After completion, drawing stays enabled only for Repeatable sheets, whose next line
            // resets the sheet.
            return !IsDone || Repeatable;
        }

        public override void ResetSheet()
        {
            base.ResetSheet();

            _currentStep = 0;

            if (_result != null)
            {
                RemoveGameObject(_result);
                _result = null;
            }

            foreach (ADStep step in _AdSteps)
            {
                step.DrawnSteps.Clear();
            }
            // These lists exist only for the modes that use them (see Awake), hence the null
            // checks.
            if (_lineRenderers != null) _lineRenderers.Clear();
            if (_multiStepClassification != null) _multiStepClassification.Clear();
            if (_contours != null) _contours.Clear();

            IsDone = false;
            _classifying = false;
        }

        public override void ProcessDoneButton()
        {
            // Ignores repeat presses while an assembly is pending.
            if (_classifying) return;

            _classifying = true;
            StartCoroutine(AssembleDrawingOnEndOfFrame());
        }

        public override bool ShowHelperImage()
        {
            return Type == StepByStepType.UnlimitedSteps || Repeatable || !IsDone;
        }

        public override bool HasBeenProcessed()
        {
            return _processed;
        }

        // ****************************************************************************************************************
        //  PRIVATE FUNCTIONS
        // ****************************************************************************************************************

        private void Awake()
        {
            SheetGameObjects = new List<GameObject>();
            _currentStep = 0;
            IsDone = false;

            // Lists are created only for the modes that read them; other modes keep them null.
            if (Type == StepByStepType.LimitedSteps)
            {
                _multiStepClassification = new List<float[]>();
            }

            if (Type == StepByStepType.LimitedSteps || Type == StepByStepType.UnlimitedSteps)
            {
                _lineRenderers = new List<LineRenderer>();
            }

            if (Type == StepByStepType.UnlimitedSteps)
            {
                _contours = new List<Point[]>();
            }

            // Sprites use the full texture, a centered pivot and 100 pixels per unit.
            _final = Sprite.Create(Final, new Rect(0f, 0f, Final.width, Final.height), new Vector2(0.5f, 0.5f), 100f);

            if (HelperPosition != HelperPositions.Center) return;
            
            _steps = new Sprite[_AdSteps.Length];
            for (int i = 0; i < _AdSteps.Length; i++)
            {
                _steps[i] = Sprite.Create(_AdSteps[i].Texture, new Rect(0f, 0f, _AdSteps[i].Texture.width, _AdSteps[i].Texture.height), new Vector2(0.5f, 0.5f), 100f);
            }
        }

        private IEnumerator AssembleDrawingOnEndOfFrame()
        {
            // Waits at least one frame, and longer until PreProcessSheet has finished, so every
            // step has a contour before matching.
            do
            {
                yield return new WaitForEndOfFrame();
            } while (!_processed);

            AssembleDrawing();
            _classifying = false;
        }

        private void AssembleDrawing()
        {
            // The first two cases do their mode-specific matching and coloring, then jump with
            // goto to the StepByStep case, which builds the result for all modes.
            switch (Type)
            {
                case StepByStepType.LimitedSteps:
                    if (!FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
                    {
                        // Without scores, drawing i simply goes to step i, in drawing order.
                        for (int i = 0; i < _lineRenderers.Count && i < _AdSteps.Length; i++) _AdSteps[i].DrawnSteps.Add(_lineRenderers[i]);
                        goto case StepByStepType.StepByStep;
                    }
                    // bestMatches[i] is the step chosen for drawing i, with each step used once,
                    // so total cost is minimized and total score maximized.
                    int[] bestMatches = HungarianAlgorythm(_multiStepClassification);
                    foreach (ADStep step in _AdSteps)
                    {
                        // Any lines already attached to steps are destroyed before the assignment
                        // is applied.
                        foreach (var drawingobject in step.DrawnSteps) Destroy(drawingobject);
                        step.DrawnSteps.Clear();
                    }

                    for (int i = 0; i < bestMatches.Length; i++)
                    {
                        var lineRenderer = _lineRenderers[i];
                        // Each line is colored by its score for the step it was assigned, which
                        // need not be its highest single score.
                        ChangeLineColors(ref lineRenderer, _multiStepClassification[i][bestMatches[i]]);
                        _AdSteps[bestMatches[i]].DrawnSteps.Add(lineRenderer);
                    }

                    goto case StepByStepType.StepByStep;
                case StepByStepType.UnlimitedSteps:
                    if (FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
                    {
                        // Step reference contours are gathered into one array so every stored
                        // drawing contour can be compared with all of them.
                        var topDownContours = new Point[_AdSteps.Length][];
                        for (int i = 0; i < _AdSteps.Length; i++) topDownContours[i] = _AdSteps[i].Contour;

                        // bestMatchIndicesForStep[i] is used as the step index for drawing i; the
                        // other two outputs are discarded.
                        ADShapeEvaluator.GetHausdorffDistance(_contours.ToArray(), topDownContours, out var bestMatchIndicesForStep, out _, out _);

                        Mat printMat;
                        for (int i = 0; i < bestMatchIndicesForStep.Length; i++)
                        {
                            _AdSteps[bestMatchIndicesForStep[i]].DrawnSteps.Add(_lineRenderers[i]);
                            var contour = _contours[i];
                            // The line is scored again against its matched step, passing false
                            // where ProcessDraw passes true.
                            var classification = _AdSteps[bestMatchIndicesForStep[i]].Classify(ref contour, false, out printMat);
                            var lineRenderer = _lineRenderers[i];
                            ChangeLineColors(ref lineRenderer, classification);
                        }
                    }
                    
                    // The lines matched above stay referenced by their steps' DrawnSteps; these
                    // lists are emptied for the next round.
                    _contours.Clear();
                    _lineRenderers.Clear();
                    goto case StepByStepType.StepByStep;
                case StepByStepType.StepByStep:
                    // Shared finishing path for every mode.
                    _currentStep = 0;
                    IsDone = true;

                    // A result from a previous round is removed and destroyed before a new one is
                    // built.
                    if (_result != null)
                    {
                        RemoveGameObject(_result);
                        Destroy(_result);
                    }
                    // Without a Skeleton, an empty object named after the drawing serves as the
                    // root.
                    _result = Skeleton != null ? Instantiate(Skeleton) : new GameObject {name = Name};

                    _result.transform.parent = transform;
                    // The root is placed at the sheet's origin with unit scale. Setting
                    // transform.parent keeps world positions, so lines reparented below stay where
                    // they were drawn.
                    _result.transform.localPosition = default;
                    _result.transform.localScale = new Vector3(1f, 1f, 1f);
                    // An ADStepMapper on the skeleton may supply a parent per step index; without
                    // one, or with a null entry, lines go under the result root.
                    var mapper = _result.GetComponent<ADStepMapper>();
                    AddGameObject(_result);
                    for (int i = 0; i < _AdSteps.Length; i++)
                    {
                        // If only one line, attach to skeleton joint directly
                        if (_AdSteps[i].DrawnSteps.Count == 1)
                        {
                            if (_AdSteps[i].DrawnSteps[0] == null) continue;
                            // The line is taken out of the sheet's tracked objects, renamed after
                            // its step and given FinalColor; lines in the grouped case below keep
                            // their colors.
                            RemoveGameObject(_AdSteps[i].DrawnSteps[0].gameObject);
                            _AdSteps[i].DrawnSteps[0].transform.name = _AdSteps[i].Name;
                            _AdSteps[i].DrawnSteps[0].startColor = FinalColor;
                            _AdSteps[i].DrawnSteps[0].endColor = FinalColor;

                            _AdSteps[i].DrawnSteps[0].transform.parent = mapper != null && mapper.StepParents[i] != null ? mapper.StepParents[i].transform : _result.transform;
                        }
                        // If more than one line, construct skeleton joint as a joint to the line(s)
                        else if (_AdSteps[i].DrawnSteps.Count > 1)
                        {
                            // Several lines for one step are grouped under a new object named
                            // after the step, which takes the parent slot instead.
                            var lineGroup = new GameObject() { name = _AdSteps[i].Name };
                            
                            lineGroup.transform.parent = mapper != null && mapper.StepParents[i] != null ? mapper.StepParents[i].transform : _result.transform;
                            
                            foreach (var c in _AdSteps[i].DrawnSteps)
                            {
                                if (c == null) continue;
                                RemoveGameObject(c.gameObject);
                                c.transform.parent = lineGroup.transform;
                            }
                        }
                        // Emptying DrawnSteps here means the next round starts with no lines
                        // attached to any step.
                        _AdSteps[i].DrawnSteps.Clear();
                    }

                    // A Repeatable result is hidden once ADFreezeMoving.Freeze is next set.
                    if (Repeatable) { StartCoroutine(HideResultOnClick(true)); }

                    FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADDrawingComplete{DrawingName = Name});
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IEnumerator HideResultOnClick(bool calledOnClassify)
        {
            // these are also hold on the next screen so wait for them
            if (!calledOnClassify)
            {
                while (ADFreezeMoving.Freeze) yield return new WaitForEndOfFrame();
            }

            while (!ADFreezeMoving.Freeze) yield return new WaitForEndOfFrame();
            // This is reached only after Freeze has been set. When called from Show, Freeze must
            // first clear, so a freeze already active at that moment does not hide the result at
            // once.
            _result.SetActive(false);
        }

        private void ChangeLineColors(ref LineRenderer lineRenderer, float classification)
        {
            // Give uniform color if we don't use the step-evaluation
            if (!FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation)
            {
                lineRenderer.startColor = FinalColor;
                lineRenderer.endColor = FinalColor;
                return;
            }
            // Scores above 50 are good, above 0 near-good, and anything else bad; for example, 50
            // gives NearGoodMatchColor and 0 gives BadMatchColor.
            if (classification > 50)
            {
                lineRenderer.startColor = GoodMatchColor;
                lineRenderer.endColor = GoodMatchColor;
            }

            else if (classification > 0)
            {
                lineRenderer.startColor = NearGoodMatchColor;
                lineRenderer.endColor = NearGoodMatchColor;
            }

            else
            {
                lineRenderer.startColor = BadMatchColor;
                lineRenderer.endColor = BadMatchColor;
            }
        }

        private static int[] HungarianAlgorythm(IList<float[]> matrix)
        {
            // Rows are drawings and columns are steps, and each cost is 100 minus the score: a
            // score of 80 costs 20, so minimizing cost maximizes score. Columns are read only up
            // to the row count.
            float[][] costs = new float[matrix.Count][];

            for (int i = 0; i < matrix.Count; i++)
            {
                costs[i] = new float[matrix[i].Length];
                for (int j = 0; j < matrix.Count; j++)
                {
                    costs[i][j] = (100 - matrix[i][j]);
                }
            }

            // Subtracting each row's minimum leaves at least one zero per row; for example, costs
            // 20, 35, 60 become 0, 15, 40.
            float[] minInRow = new float[costs.Length];
            for (int i = 0; i < costs.Length; i++)
            {
                minInRow[i] = costs[i].Min();
                for (int j = 0; j < costs.Length; j++)
                {
                    costs[i][j] -= minInRow[i];
                }
            }

            // The same is done for columns, giving each column a zero as well; _min starts at 100,
            // so any column minimum above 100 is taken as 100.
            float[] minInCol = new float[costs.Length];
            for (int i = 0; i < costs.Length; i++)
            {
                float _min = 100;
                for (int j = 0; j < costs.Length; j++)
                {
                    _min = Mathf.Min(_min, costs[j][i]);
                }

                minInCol[i] = _min;
                for (int j = 0; j < costs.Length; j++)
                {
                    costs[j][i] -= minInCol[i];
                }
            }

            while (true)
            {
                // assignedRow[i] holds the column assigned to row i, or -1; it is rebuilt from
                // scratch on each pass over the updated costs.
                int[] assignedRow = Enumerable.Repeat(-1, costs.Length).ToArray();

                var markedTrue = new List<int>();
                var markedFalse = new List<int>();
                for (int i = 0; i < costs.Length; i++)
                {
                    // An augmenting path moves earlier rows to other zeros, so the assignment is
                    // as large as the zeros allow and the lines below leave a cost uncovered.
                    if (AssignRow(costs, i, assignedRow, new bool[costs.Length])) continue;
                    
                    markedTrue.Add(i); // no assigned row? check this row

                    // Every zero column of an unassigned row is marked once.
                    for (int j = 0; j < costs.Length; j++)
                    {
                        if (markedFalse.Contains(j)) continue;
                        if (System.Math.Abs(costs[i][j]) < 0.01f)
                        {
                            markedFalse.Add(j);
                        }
                    }
                }

                // Every row has its own zero column, so assignedRow is a complete drawing-to-step
                // assignment.
                if (!assignedRow.Contains(-1)) return assignedRow;

                // Rows assigned to a marked column are marked too, and so are their zero columns.
                // Because markedFalse grows while k walks it, the marking spreads until nothing
                // new is reached.
                var additionalMarkedTrues = new List<int>();
                for (int k = 0; k < markedFalse.Count; k++)
                {
                    int value = markedFalse[k];
                    for (int j = 0; j < costs.Length; j++)
                    {
                        if (additionalMarkedTrues.Contains(j)) continue;
                        if (assignedRow[j] == value)
                        {
                            additionalMarkedTrues.Add(j);
                            for (int c = 0; c < costs.Length; c++)
                            {
                                if (!markedFalse.Contains(c) && System.Math.Abs(costs[j][c]) < 0.01f) markedFalse.Add(c);
                            }
                        }
                    }
                }

                // Every unmarked row is covered entirely, and every marked column is covered; the
                // remaining cells are uncovered.
                var marked = Enumerable.Repeat(Enumerable.Repeat(false, costs.Length).ToArray(), costs.Length).ToArray();
                for (int i = 0; i < costs.Length; i++)
                {
                    if (markedTrue.Contains(i)) continue;
                    if (additionalMarkedTrues.Contains(i)) continue;

                    marked[i] = Enumerable.Repeat(true, costs.Length).ToArray();
                }

                foreach (int value in markedFalse)
                {
                    for (int i = 0; i < costs.Length; i++)
                    {
                        marked[i][value] = true;
                    }
                }

                // The smallest uncovered cost, capped at 100, is subtracted from uncovered cells
                // and added to cells that are both in a covered row and in a marked column,
                // creating a new zero for the next pass.
                float min = 100f;
                for (int i = 0; i < costs.Length; i++)
                {
                    for (int j = 0; j < costs.Length; j++)
                    {
                        if (!marked[i][j]) min = Mathf.Min(min, costs[i][j]);
                    }
                }

                for (int i = 0; i < costs.Length; i++)
                {
                    for (int j = 0; j < costs.Length; j++)
                    {
                        if (!marked[i][j])
                        {
                            costs[i][j] -= min;
                        }
                        else if (!markedTrue.Contains(i) && !additionalMarkedTrues.Contains(i) && markedFalse.Contains(j))
                        {
                            costs[i][j] += min;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives row i a zero-cost column no other row holds, moving the holder of a taken column to
        /// another of its zeros when it can. Reduced costs are floats, so anything below 0.01
        /// counts as zero.
        /// </summary>
        private static bool AssignRow(float[][] costs, int i, int[] assignedRow, bool[] seen)
        {
            for (int j = 0; j < costs.Length; j++)
            {
                if (seen[j] || System.Math.Abs(costs[i][j]) >= 0.01f) continue;
                seen[j] = true;
                // holder is the row that currently owns column j. It is asked recursively to move,
                // and seen is shared across the whole search, so each column is tried once and the
                // recursion ends.
                int holder = Array.IndexOf(assignedRow, j);
                // For example, if row 0 holds column 2 and row 1's only zero is column 2, row 0
                // moves to another of its zeros and row 1 takes column 2.
                if (holder < 0 || AssignRow(costs, holder, assignedRow, seen))
                {
                    assignedRow[i] = j;
                    return true;
                }
            }
            return false;
        }
    }
}
