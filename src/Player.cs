/// <summary>
/// Plain data holder. Experience stores the raw value but reads it divided by 100 in integer math,
/// so 250 reads as 2. Message appends a fixed suffix on set, and Speed is stored unchanged.
/// </summary>
public class Player
{
    public int Experience
    {
        get
        {
            return this.experience / 100;
        }
        set
        {
            this.experience = value;
        }
    }

    public string Message
    {
        get
        {
            return this.message;
        }
        set
        {
            this.message = value + "Hyehehehehehehe";
        }
    }

    public float Speed { get; set; }

    private int experience;

    private string message;
}
