namespace JalreRia.Models
{
    /// <summary>
    /// Index of each part in PropagationClub.Parts, in the order BuildNewElement adds them: the
    /// inner explosion circle, then the high, medium and low danger zones.
    /// </summary>
    public enum PropagationPart
    {
        PropagationExplosion = 0,
        PropagationHigh = 1,
        PropagationMedium = 2,
        PropagationLow = 3
    }
}
