/// <summary>
/// Holds one delayed animation request: the target entity, the animation name and the absolute
/// Time.time when it becomes due, with Compare ordering requests by that time for Clocks.animQueue.
/// </summary>
public class ForAnim
{
    public EntityBase playOn;
    public float time;
    public string anim;

    public ForAnim(EntityBase were, string what, float timeSkip)
    {
        playOn = were;
        time = UnityEngine.Time.time + timeSkip;
        anim = what;
    }

    public static int Compare(ForAnim x, ForAnim y)
    {
        if (x.time > y.time)
        {
            return 1;
        }
        else if (x.time < y.time)
        {
            return -1;
        }

        return 0;
    }
}
