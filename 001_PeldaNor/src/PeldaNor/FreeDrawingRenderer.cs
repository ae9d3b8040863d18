/*
 * Lets one pointer paint on this object's mesh by stamping a brush texture into a RenderTexture
 * that replaces the material's main texture. OnPointerDown claims the pointer id, checks the areas
 * mask, stamps once and dispatches a start action. OnDrag stamps along a quadratic Bezier from the
 * last point so the stamps overlap. OnPointerUp releases the id, restores the EventSystem drag
 * threshold and dispatches a stop action. The RenderTexture is taken from the store drawing with
 * the same DrawingIndex, or created from the current main texture, and it is handed back to that
 * drawing on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor
{
    public class FreeDrawingRenderer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Size of any newly created RenderTexture. It is also the scale that maps mesh-local
        /// coordinates to pixels in DrawToRenderTexture.
        /// </summary>
        public Vector2 rtSize = new Vector2 (1920, 1080);
        
        public Material lineMaterial;
        public Texture2D painterBrushTexture; 
        /// <summary>
        /// Optional mask sampled at the press point. Zero alpha refuses a stroke there, and any
        /// other alpha becomes the line material's _AreaAlpha.
        /// </summary>
        public Texture2D areasTexture;
        public AudioSource drawAudioSource;
        public int DrawingIndex;


        private bool isDraggingOustideDrawingArea = false;
        private Bounds meshLocalBounds;

        private int eventSystemDefaultDragThreshold;
        /// <summary>
        /// World-space spacing between stamps: a drag of 0.05 units gives 0.05 / 0.005 = 10 steps.
        /// </summary>
        private float MaximumDistanceBetweenPoints = 0.005f;
        /// <summary>
        /// Id of the pointer that is painting, or -1 when none; other pointers are ignored until it
        /// is released.
        /// </summary>
        private int pointerCurrentId = -1;
        
        public Texture DrawingTexture
        {
            get
            {
                // Falls back to Unity's white texture, so callers get a texture even when the
                // material has none.
                Texture drawingTexture = GetComponent<Renderer>().material.mainTexture;
                if (drawingTexture == null)
                {
                    drawingTexture = Texture2D.whiteTexture;
                }
                return drawingTexture;
            }
        }

        private Material areaMaterial;
        private Vector3 p1;
        private Vector3 controlPoint;
        private RenderTexture rendTex;
        /// <summary>
        /// Set on the first accepted press and not cleared in this class, so the analytics event
        /// fires once per component instance.
        /// </summary>
        private bool startedDrawing;
        private Creator.CreatorStore store;

        void OnEnable()
        {
            store = Creator.CreatorStore.Instance;
            if (areasTexture == null)
            {
                lineMaterial.SetTexture("_AreasTex", Texture2D.whiteTexture);
            }
            else
            {
                lineMaterial.SetTexture("_AreasTex", areasTexture);
            }

            // With create false this only picks up a cached texture; nothing is allocated until
            // the first press.
            GetRenderTexture(false);

            // Cached for AreasTextureXY, which turns hit points into mask pixel coordinates.
            meshLocalBounds = GetComponent<MeshFilter>().mesh.bounds;
        }
        void OnDisable()
        {
            // store is only assigned in OnEnable; without it the texture cannot be handed back.
            if (store == null) return;
            var drawing = store.GetDrawingWithIndex(DrawingIndex);

            if (rendTex != null && drawing != null)
            {
                // Lets GetRenderTexture restore the painted texture when a renderer with this
                // DrawingIndex is enabled again.
                drawing.CachedRenderTexture = rendTex;
            }
            

        }
        
        public void OnPointerDown (PointerEventData eventData)
        {
            // The first pointer claims ownership, and a second finger pressing during a stroke is
            // ignored.
            if (pointerCurrentId < 0)
            {
                pointerCurrentId = eventData.pointerId;
            }
            else if(pointerCurrentId != eventData.pointerId)
            {
                return;
            }

            if (startedDrawing == false)
            {
                TrackStartedDrawingEvent(Creator.CreatorStore.Instance.CurrentDrawing);
                startedDrawing = true;
            }

            eventSystemDefaultDragThreshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;
            // A zero threshold makes drag events arrive from the first pixel of movement. The old
            // value is saved and restored on release or when the mask refuses the press.
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = 0;

            
            lineMaterial.color = Creator.CreatorStore.Instance.CurrentColor;
            p1 = eventData.pointerCurrentRaycast.worldPosition;

            // The start point and control point match, so the first drag segment is a straight
            // line.
            controlPoint = p1;


            if (areasTexture != null)
            {   
                Vector2 xy = AreasTextureXY(p1);

                Color pixelColor = areasTexture.GetPixel((int)xy.x, (int)xy.y);

                Debug.LogFormat("pixelColor {0} (int)xy.x {1}, (int)xy.y {2}", pixelColor, (int)xy.x, (int)xy.y);

                // Returning here skips the dispatch and the audio, and releases the pointer id so
                // OnDrag does not paint.
                if (pixelColor.a == 0)
                {
                    pointerCurrentId = -1;
                    UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = eventSystemDefaultDragThreshold;
                    return;
                }
                lineMaterial.SetFloat("_AreaAlpha", pixelColor.a);
            }
            else
            {
                lineMaterial.SetFloat("_AreaAlpha", 1);
            }

            
            RenderTexture.active = GetRenderTexture();
            DrawToRenderTexture(GetRenderTexture(), p1, painterBrushTexture, 50 );
            RenderTexture.active = null;


            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_PROCESS_START_FREE_HAND_DRAWING));

            if (drawAudioSource != null)
            {
                drawAudioSource.Play();
            }

        }

        void TrackStartedDrawingEvent(Creator.Drawing drawing)
        {
            var analyticsAction =
                new AnalyticsTrackEvent()
                {
                    Category = "Creator",
                    Action = "Started Drawing",
                    Label = drawing.Name
                };
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, analyticsAction));
        }
        
        /// <summary>
        /// Maps a world hit point to mask pixels through the mesh's local bounds: the bounds'
        /// centre on a 512x256 mask gives (0.5*512, 0.5*256) = (256, 128).
        /// </summary>
        Vector2 AreasTextureXY (Vector3 worldPos)
        {
            Vector3 localPoint = transform.InverseTransformPoint(worldPos);

            Vector2 normalizedTexturePos = new Vector2((localPoint.x - meshLocalBounds.min.x) / meshLocalBounds.size.x, (localPoint.y - meshLocalBounds.min.y) / meshLocalBounds.size.y);

            Vector2 xy = new Vector2(normalizedTexturePos.x * areasTexture.width, normalizedTexturePos.y * areasTexture.height);

            return xy;
        }

        

        public void OnDrag (PointerEventData eventData)
        {
            if(pointerCurrentId != eventData.pointerId)
            {
                return;
            }
            
            // Leaving the mesh only sets a flag. The next drag back on the mesh restarts the curve
            // at the new hit point, so no stroke is drawn across the gap.
            if(eventData.pointerCurrentRaycast.gameObject != this.gameObject)
            {
                isDraggingOustideDrawingArea = true;
                return;
            }
            Vector3 point = eventData.pointerCurrentRaycast.worldPosition;
            
            if (isDraggingOustideDrawingArea)
            {
                isDraggingOustideDrawingArea = false;

                p1 = point;
                controlPoint = p1;
            }

            float blend = 0;
            //The distance is the number of steps it will take to move all the way to the next point.
            var distance = (point - p1).magnitude / MaximumDistanceBetweenPoints;

            // For a 0.02 move, distance is 4 and step is 0.25, so stamps fall at blend 0, 0.25,
            // 0.5 and 0.75, and the end point waits for the next segment. A zero-length move gives
            // an infinite step: one stamp at p1, then the loop ends.
            float step = 1f / distance;
            
            RenderTexture.active = GetRenderTexture();

            while (blend < 1) //do this many steps to cover the distance, ensuring the dots are always overlapping
            {
                DrawToRenderTexture(GetRenderTexture(), Bezier.GetPoint(p1, controlPoint, point, blend), painterBrushTexture, 50);
                blend += step;
            }

            RenderTexture.active = null;
            
            //Estimate the next control point from the direction of the curve at its end point.
            float distanceToP2 = (point - p1).magnitude;

            Vector3 firstDerivative = Bezier.GetFirstDerivative(p1, controlPoint, point, 1).normalized;
            // The next control point continues along the end tangent for 0.4 of this segment's
            // length, so consecutive segments join smoothly.
            controlPoint = point + firstDerivative * distanceToP2 * 0.4f;

            p1 = point; 

            
        }
        
        public void OnPointerUp (PointerEventData eventData)
        {
            if(pointerCurrentId != eventData.pointerId)
            {
                return;
            }

            // Frees ownership so any pointer can start the next stroke.
            pointerCurrentId = -1;

            if (drawAudioSource != null)
            {
                drawAudioSource.Stop();
            }

            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = eventSystemDefaultDragThreshold;

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_PROCESS_STOP_FREE_HAND_DRAWING));
        }

        /// <summary>
        /// Resolves the texture in this order: the one already held, then the store drawing's
        /// CachedRenderTexture for DrawingIndex, then, if create is true, a new rtSize texture
        /// seeded by blitting the current main texture. Whatever is found becomes the material's
        /// main texture. With create false the result may be null.
        /// </summary>
        private RenderTexture GetRenderTexture(bool create = true)
        {
            if (areaMaterial == null)
            {
                areaMaterial = this.GetComponent<Renderer>().material;
                if (areaMaterial.mainTexture == null)
                {
                    // Gives a later Blit a white source, so a new canvas starts white.
                    areaMaterial.mainTexture = Texture2D.whiteTexture;
                }
            }

            if (rendTex == null)
            {
                var drawing = Creator.CreatorStore.Instance.GetDrawingWithIndex(this.DrawingIndex);
                if (drawing != null)
                {
                    rendTex = drawing.CachedRenderTexture;

                    if (rendTex != null)
                    {
                        areaMaterial.mainTexture = rendTex;
                    }
                }
            }

            if (rendTex == null && create)
            {
                rendTex = new RenderTexture((int)rtSize.x, (int)rtSize.y, 0);
                Graphics.Blit(areaMaterial.mainTexture, rendTex);
                areaMaterial.mainTexture = rendTex;
            }

            return rendTex;
        }

        private void DrawToRenderTexture (RenderTexture renderTexture, Vector3 worldPosition, Texture2D texture, float lineWidth = 50)
        {
            GL.PushMatrix(); // save matrix
            // set up a matrix for pixel-correct rendering
            GL.LoadPixelMatrix(0, renderTexture.width, 0, renderTexture.height);

            // Local coordinates are scaled by rtSize and offset by half of it. With the default
            // size, local (0,0) lands at pixel (960, 540) and local (0.5, 0.5) at (1920, 1080).
            // The brush is a lineWidth square centred there.
            Vector2 screenSpacePosition = transform.InverseTransformPoint(worldPosition);
            screenSpacePosition.x = rtSize.x / 2 + screenSpacePosition.x * rtSize.x;
            screenSpacePosition.y = rtSize.y / 2 + screenSpacePosition.y * rtSize.y;

            Graphics.DrawTexture(new Rect(screenSpacePosition.x - lineWidth / 2, screenSpacePosition.y - lineWidth / 2, lineWidth, lineWidth), texture, lineMaterial);
            GL.PopMatrix(); // restore matrix
        }
        
        /// <summary>
        /// Quadratic Bezier helpers. GetPoint clamps t to 0..1, and at t 0.5 it gives 0.25*p1 +
        /// 0.5*cp + 0.25*p2. GetFirstDerivative does not clamp t.
        /// </summary>
        private static class Bezier
        {
            public static Vector3 GetPoint (Vector3 p1, Vector3 controlPoint, Vector3 p2, float t)
            {
                t = Mathf.Clamp01(t);
                float oneMinusT = 1f - t;
                return
                    oneMinusT * oneMinusT * p1 +
                    2f * oneMinusT * t * controlPoint +
                    t * t * p2;
            }

            public static Vector3 GetFirstDerivative (Vector3 p1, Vector3 cp, Vector3 p2, float t)
            {
                return 2 * (1 - t) * (cp - p1) + 2 * t * (p2 - cp);
            }
        }
    }
}
