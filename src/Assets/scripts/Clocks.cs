/*
 * Runs a game step once per wall-clock second and plays delayed animations from a queue ordered by
 * due time. Update records Escape presses between fixed steps. FixedUpdate acts on each recorded
 * press once, either closing open windows or saving and exiting. When the whole-second counter
 * changes, it checks windows, hides the storage and tourist bars when their deadlines pass, raises
 * stepUpdate and re-sorts animQueue. The loop at the end then takes due entries off the front of
 * the queue.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Clocks : MonoBehaviour
{
    /// <summary>
    /// Whole seconds since the DateTime epoch: Ticks count 100 ns units, so dividing by 10,000,000
    /// drops everything below a second.
    /// </summary>
    public static long time;
    private static long newTime;

    private int frames = 0;
    private int lastCallFrames = 0;

    public static List<ForAnim> animQueue = new List<ForAnim>();

    public static bool escReady = true;
    private bool escPressed = false; // caught each frame, read in the fixed step

    public static float storageHide = -1;
    public static float touristHide = -1;

    private int multer = 1;

    public static event PlayerItemsHandler stepUpdate; 

    private void Awake()
    {
        // Seeding here means the first fixed step raises stepUpdate only if the second has already
        // rolled over.
        time = DateTime.Now.Ticks / 10000000;
    }

    private void Update()
    {
        // GetKeyDown is true only in the frame of the press, and FixedUpdate may run zero or
        // several times per frame, so the press is ORed in and kept until the next fixed step
        // clears it.
        escPressed |= Input.GetKeyDown(KeyCode.Escape);
    }

    private void FixedUpdate()
    {
        if (Game.waitLoad) { return; }

        if (escPressed && GUID.ready)
        {
            // escReady allows one action per recorded press and becomes true again on the first
            // fixed step that sees no press.
            if (escReady)
            {
                // While the tutorial is active, Escape saves and exits even if windows are open.
                if (GUID.UIroot.Invoke("checkAllWindows").GetBool() && !Traning.isActive)
                {
                    GUID.UIroot.Invoke("closeAllWindows");
                }
                else
                {
                    Profile.instance.SaveNow(true, false);
                    GUID.toExit();
                }
                escReady = false;
            }
        }
        else { escReady = true; }
        escPressed = false;

        // Calls toFriendMenu(false) on every fixed step while lastFriendCall is set and the friend
        // menu reports it is not open.
        if (GUID.lastFriendCall && !GUID.friendMenu.GetMember("isOpen").GetBool()) { GUID.toFriendMenu(false); }
        
        newTime = DateTime.Now.Ticks / 10000000;
        // Fires at most once per second; if several seconds pass between fixed steps, only one
        // step runs and the missed seconds are not replayed.
        if (newTime != time)
        {
            GUID.checkWindows();

            //скрытие бара склада и туристов с задержкой
            if (GUID.ready && GUID.smallStorage && storageHide > 0 && storageHide <= Time.time)
            {
                // A value of -1 means no hide is pending. Because deadlines in Time.time are only
                // checked on a second boundary, the hide can run up to a second late.
                GUID.storBar.Invoke("close");
                GUID.smallStorage = false;
                storageHide = -1;
            }

            if (GUID.ready && GUID.smallTourist && touristHide > 0 && touristHide <= Time.time)
            {
                // The bar is cleared only when the shop is closed and there is no tr_trash. While
                // trash remains, playTourist(true) is called every second and touristHide stays
                // set.
                bool noTrash = (PlayerEntities.getSingleCount("tr_trash") == 0);
                
                if (!Shop.visuals.GetMember("isOpen").GetBool() && noTrash)
                {
                    GUID.expBar.GetMember("imgMagic").SetMember("numIcon", 0);
                    GUID.expBar.GetMember("txtMagic").SetMember("text", string.Empty);
                    GUID.smallTourist = false;
                    touristHide = -1;
                }
                else if (!noTrash)
                {
                    GUID.playTourist(true);
                }
            }

            time = newTime;

            //игровые секунды - шаг игры
            stepUpdate();

            // Keeps the earliest due entry at index 0, which the drain loop depends on; entries
            // added within a second stay unsorted until the next boundary.
            animQueue.Sort(ForAnim.Compare);
        }

        // Advances by a fixed amount per fixed step, not by Time.deltaTime.
        MovementHandler.updateMoves(0.3f * multer);

        // lastCallFrames holds the frame count of the previous fixed step, so only the first fixed
        // step in each rendered frame empties the queue.
        if (lastCallFrames != Time.frameCount)
        {
            while (animQueue.Count > 0 && animQueue[0].time <= Time.time)
            {
                // If the entity has asked for a different animation since this entry was queued,
                // the entry is dropped without playing.
                if (animQueue[0].playOn.lastAnim == animQueue[0].anim)
                {
                    animQueue[0].playOn.Visuals.Invoke("playAnim", animQueue[0].anim, false);
                }
                animQueue.RemoveAt(0);
            }
        }

        lastCallFrames = Time.frameCount;
    }

    /// <summary>
    /// Under an hour it returns m:ss, for example 125 gives "2:05". From 3600 up it uses total
    /// hours, so 90000 gives "25:00:00".
    /// </summary>
    public static string secToStr(float time)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            
        if (time < 3600)
        {
            return timeSpan.Minutes.ToString() + ":"
                    + string.Format("{0:D2}", timeSpan.Seconds);
        }
        else
        {
            return (int)timeSpan.TotalHours + ":"
                    + string.Format("{0:D2}", timeSpan.Minutes) + ":"
                    + string.Format("{0:D2}", timeSpan.Seconds);
        }
    }
}
