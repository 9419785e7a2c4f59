// A range of integers with a weight, for RandomRange's weighted rolls.
/// <summary>
/// Min is inclusive and max is exclusive: (0, 6) gives 0..5 and (6, 11) gives 6..10.
/// </summary>
public class IntRange
{
    public int Min;
    public int Max;
    public float Weight;

    public IntRange(int min, int max, float weight)
    {
        Min = min;
        Max = max;
        Weight = weight;
    }
}
