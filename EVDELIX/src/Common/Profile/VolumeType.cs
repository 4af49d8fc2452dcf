/// <summary>
/// How a profile counts a bar's volume: one entry at the close (Count), or spread over the bar's
/// price range (VolumeWeightedTpo).
/// </summary>
public enum VolumeType
{
    Count,
    VolumeWeightedTpo,
}
