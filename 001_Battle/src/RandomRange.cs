// Weighted random rolls over integer ranges.
public static class RandomRange
{
    /// <summary>
    /// Picks one range with probability proportional to its weight, then an integer in it
    /// (max exclusive). With no positive weight every range is equally likely.
    /// </summary>
    public static int Range(params IntRange[] ranges)
    {
        float total = 0f;
        foreach (IntRange range in ranges)
        {
            total += UnityEngine.Mathf.Max(range.Weight, 0f);
        }

        IntRange chosen = ranges[ranges.Length - 1];
        if (total <= 0f)
        {
            chosen = ranges[UnityEngine.Random.Range(0, ranges.Length)];
        }
        else
        {
            float roll = UnityEngine.Random.value * total;
            foreach (IntRange range in ranges)
            {
                float weight = UnityEngine.Mathf.Max(range.Weight, 0f);
                if (roll < weight)
                {
                    chosen = range;
                    break;
                }

                roll -= weight;
            }
        }

        return UnityEngine.Random.Range(chosen.Min, chosen.Max);
    }
}
