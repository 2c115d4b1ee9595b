/*
 * Hosts three Scaleform movies (preloader, game map and interface) and turns touch and mouse input
 * into map panning, pinch zoom and mouse events routed by hit test. Update creates the preloader
 * on its first call. It then eases the viewport toward a requested centre and eases the zoom back
 * to ZOOM_BACK, then handles input. FixedUpdate handles pinch zoom through zoomBy, which clamps
 * the zoom and passes it to MainMC. The static mov and interfaceMov come from CreateGameMC and
 * CreateUIMC and must exist before centring or input handling uses them.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Scaleform;


public class CameraMovie : SFCamera
{
    public static bool scrollEnabled = true;//блокировка скролинга камеры для туториала

    public      static bool isScrolling = false;//чтобы не было срабатывания выделения здания во время скролинга внутри игрового поля

    private const float MIN_ZOOM = 0.3f;
    private const float MAX_ZOOM = 3;
    private const float ZOOM_BACK = 1.5f;

    private static MainMC mov;
    private static InterfaceMC interfaceMov;

    private bool initialized = false;

    public static CameraMovie instance;

    private float lastDistance;

    public static event PlayerItemsHandler cameraReached;

    private Vector2 moveTo;
    private Vector2 firstTouchPos;
    private Vector2 touchPos = new Vector2(0, 0);
    private Vector2 prevPivot = Vector2.zero;

    private bool startDrag;
    private bool startScrollMap;

    public static bool moveVP = false;
    private static Vector2 movePoint = new Vector2();

    /// <summary>
    /// Shared static zoom factor, kept within MIN_ZOOM..MAX_ZOOM (0.3..3) by checkZoomBounds.
    /// </summary>
    public static float currentZoom = 1.0f;
    public float stepPerSecond = 0.5f;//zoom/sec

    private static Value watched;

    public IEnumerator Start()
    {
        SF_SetKey("YOUR_SCALEFORM_LICENSE_KEY");

        SF_SetTextureCount(500);

        instance = this;

        return base.Start();
    }

    private void FixedUpdate()
    {
        if (!scrollEnabled) { return; }

        // Resetting lastDistance to 0 outside a pinch keeps the equality check below from skipping
        // the first frame of the next pinch.
        if (Input.touchCount < 2) { lastDistance = 0; return; }
        // Continues if at least one of the two fingers moved.
        if (Input.touches[0].phase != TouchPhase.Moved && 
            Input.touches[1].phase != TouchPhase.Moved) { lastDistance = 0; return; }

        Touch[] touches = Input.touches;
        float distance = Vector2.Distance(touches[0].position, touches[1].position);
        if (distance == lastDistance) { return; }

        // Вычисляем расстояние между пальцами в этом и предыдущем кадре, 
        // определяем на сколько пальцы разошлись (расширили масштаб) или свелись
        float touchDelta = (touches[1].position - touches[0].position).magnitude;
        // The previous finger spacing is rebuilt by subtracting each deltaPosition. Example:
        // fingers now 100 px apart and before 90 px gives a difference of 10. At deltaTime 0.02
        // and stepPerSecond 0.5 that is zoomBy(0.1), or 10% more zoom.
        float prevTouchDeltaMag = (touches[1].position - touches[1].deltaPosition - (touches[0].position - touches[0].deltaPosition)).magnitude;
        float deltaMagnitudeDiff = touchDelta - prevTouchDeltaMag;

        // Определяем центр относительно двух пальцев.
        Vector2 center = (touches[0].position + touches[1].position) / 2f;

        // Изменяем масштаб, в зависимости от разницы между расстояниями в этом и прошлом касании
        zoomBy(deltaMagnitudeDiff * Time.deltaTime * stepPerSecond);

        lastDistance = distance;
    }

    /// <summary>
    /// Converts the entity's screen point into the viewport offset that puts it at screen centre,
    /// then sets moveVP so Update eases there over several frames.
    /// </summary>
    public static void centerOn(Value entity)
    {
        Value pt = entity.GetMember("screenPt");
        movePoint.x = (float)pt.GetMember("x").GetNumber();
        movePoint.y = (float)pt.GetMember("y").GetNumber();

        movePoint.x -= Screen.width / 2;
        movePoint.y -= Screen.height / 2;

        moveVP = true;
    }

    public static void quickCenter(Value entity)
    {
        Value pt = entity.GetMember("screenPt");
        movePoint.x = (float)pt.GetMember("x").GetNumber();
        movePoint.y = (float)pt.GetMember("y").GetNumber();

        movePoint.x -= Screen.width / 2;
        movePoint.y -= Screen.height / 2;

        // MoveViewPort takes the negated offset, matching Update, which compares GetViewPortOffset
        // directly with movePoint.
        mov.MoveViewPort(-(int)movePoint.x, -(int)movePoint.y);
    }

    public static void quickCenter(Vector2 coords)
    {
        // Same jump as the Value overload, but the point comes from isometric map coordinates
        // through the map's isoToScreen.
        Value pt = PlayerEntities.mapView.Invoke("isoToScreen", (double)coords.x, (double)coords.y);
        movePoint.x = (float)pt.GetMember("x").GetNumber();
        movePoint.y = (float)pt.GetMember("y").GetNumber();

        movePoint.x -= Screen.width / 2;
        movePoint.y -= Screen.height / 2;

        mov.MoveViewPort(-(int)movePoint.x, -(int)movePoint.y);
    }

    public void zoomBy(float delta)
    {
        // Zoom changes in proportion: delta 0.1 at zoom 2 gives 2.2. A delta of 0 just reapplies
        // the clamp and passes the current zoom to MainMC.
        currentZoom += delta * currentZoom;
        checkZoomBounds();
        
        MainMC.instance.SetZoom(currentZoom);
    }

    public void setZoom(float zoom)
    {
        currentZoom = zoom;
        checkZoomBounds();

        MainMC.instance.SetZoom(currentZoom);
    }

    public void checkZoomBounds()
    {
        if (currentZoom > MAX_ZOOM) currentZoom = MAX_ZOOM;
        else if (currentZoom < MIN_ZOOM) currentZoom = MIN_ZOOM;
    }

    private bool zoomOut = false;

    public void Update()
    {
        if (!initialized)
        {
            initialized = true;
            // Happens once, on the first Update.
            CreatePreloader();
        }

        base.Update();

        // While loading, the base movie update still runs, but camera moves and input are ignored.
        if (Game.waitLoad) { return; }

        if (moveVP)
        {
            Vector2 curOffset = mov.GetViewPortOffset();
            // Within 10 px the centring stops and the tutorial is told, but one more easing step
            // is still applied in this frame.
            if (Vector2.Distance(curOffset, movePoint) < 10)
            {
                moveVP = false;
                if (Traning.isActive) { Traning.cameraCall(); }
            }
            // Each frame covers 20% of the remaining distance, so 200 px becomes 160 px, then 128
            // px. The speed therefore depends on frame rate.
            Vector2 newPoint = Vector2.Lerp(curOffset, movePoint, 0.2f);
            mov.MoveViewPort((int)-newPoint.x, (int)-newPoint.y);
            startScrollMap = false;
        }

        if (zoomOut)
        {
            // Eases toward 1.5 until it is within 0.1, for example 3 to 2.7 to 2.46.
            if (currentZoom - ZOOM_BACK < 0.1) { zoomOut = false; }
            else
            {
                currentZoom = Mathf.Lerp(currentZoom, ZOOM_BACK, 0.2f);
                zoomBy(0);
            }
        }

        if (Input.touchCount > 1)
        {
            startDrag = false;
            if (!isScrolling) { isScrolling = true; PlayerEntities.unGrab(); }

            foreach (Touch touch in Input.touches)
            {
                // Lifting a finger during a multi-touch while zoomed past ZOOM_BACK starts the
                // ease back.
                if (touch.phase == TouchPhase.Ended && currentZoom > ZOOM_BACK) { zoomOut = true; }
            }
        }
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
        {
            // Set below to 1 when a press starts, 3 while dragging with the button held, and 2 on
            // release; this value goes to HandleMouseEvent.
            int input = 0;
            Vector2 clickPos = Input.mousePosition;

            if (this.startDrag)
            {
                //двигаем карту
                input = 3;

                if (scrollEnabled && this.startScrollMap)
                {
                    // Panning follows the pointer from the first move, but the drag counts as
                    // scrolling, and releases any grabbed entity, only after it passes 50 px from
                    // the start.
                    if (!isScrolling && Vector2.Distance(firstTouchPos, clickPos) > 50) { isScrolling = true; PlayerEntities.unGrab(); }
                    Vector2 deltaPos = clickPos - this.touchPos;

                    // Y is negated because Unity mouse coordinates start at the bottom-left while
                    // the movie starts at the top-left, the same reason for the flip before the
                    // hit test.
                    this.panBy(deltaPos.x, -deltaPos.y);

                    this.touchPos = clickPos;
                }
            }
            else if (Input.GetMouseButton(0))
            {
                isScrolling = false;
                input = 1;
                this.startDrag = true;
                firstTouchPos = clickPos;
                this.touchPos = firstTouchPos;
            }

            if (Input.GetMouseButtonUp(0))
            {
                input = 2;
                this.startDrag = false;
                startScrollMap = false;
            }

            // Mouse events reach the movies only when the map is not being scrolled, or when
            // scrolling is disabled.
            if (!this.startScrollMap || !scrollEnabled)
            {
                clickPos.y = Screen.height - clickPos.y;
                bool tmp = false;

                bool sentToGame = false;
                bool sentToInterface = false;

                if (input == 1)
                {
                    // A press that hits a visible interface shape goes only to the interface.
                    // Otherwise it goes to the game and allows map scrolling for this drag, so
                    // drags that begin on the UI never pan.
                    sentToInterface = interfaceMov.DoHitTest(clickPos.x, clickPos.y, HitTestType.HitTest_ShapesNoInvisible);
                    if (!sentToInterface) { sentToGame = true; startScrollMap = true; }
                }
                else
                {
                    // Moves and releases are sent to both movies.
                    sentToInterface = true;
                    sentToGame = true;
                }

                if (sentToInterface)
                {
                    interfaceMov.HandleMouseEvent(clickPos.x, clickPos.y, input, 0, 0, ref tmp);
                }

                if (sentToGame)
                {
                            mov.HandleMouseEvent(clickPos.x, clickPos.y, input, 0, 0, ref tmp);
                }
                else
                {
                    // When the interface took the press, the game still gets the event, but at a
                    // point far off screen.
                    mov.HandleMouseEvent(-20000, -20000, input, 0, 0, ref tmp);
                }
            }
            
        }
    }

    private void panBy(float x, float y)
    {
        mov.PanViewPort((int)x, (int)y);
    }

    /// <summary>
    /// Overriding with an empty body keeps the base OnGUI from running.
    /// </summary>
    public override void OnGUI()
    {
        return;
    }

    public void CreateGameMC()
    {
        // Each movie gets its own layer index here (0, 1 and 3). The game and interface movies do
        // not scale and do not set up their first frame; the preloader uses no-border scaling and
        // does set it up.
        SFMovieCreationParams mcParams = SFCamera.CreateMovieCreationParams("Buildings.swf", 0);
        mcParams.TheScaleModeType = ScaleModeType.SM_NoScale;
        mcParams.IsInitFirstFrame = false;
        mcParams.IsAutoManageViewport = true;

        mov = new MainMC(this, SFCamera.SFMgr, mcParams);
    }

    public void CreateUIMC()
    {
        SFMovieCreationParams mcParams = SFCamera.CreateMovieCreationParams("MainInterface.swf", 1);
        mcParams.TheScaleModeType = ScaleModeType.SM_NoScale;
        mcParams.IsInitFirstFrame = false;
        mcParams.IsAutoManageViewport = true;

        interfaceMov = new InterfaceMC(this, SFCamera.SFMgr, mcParams);
    }

    public void CreatePreloader()
    {
        SFMovieCreationParams mcParams = SFCamera.CreateMovieCreationParams("Preloader.swf", 3);
        mcParams.TheScaleModeType = ScaleModeType.SM_NoBorder;
        mcParams.IsInitFirstFrame = true;
        mcParams.IsAutoManageViewport = true;

        new PreloaderMC(this, SFCamera.SFMgr, mcParams);
    }
}
