/*
 * Holds a progress snapshot of minimum, maximum, current value and a state, with a constant string
 * key named NAVIGATION_PARAMETER; no range checks apply.
 */
namespace JalreRia.Data
{
    public class MapProgress
    {
        public const string NAVIGATION_PARAMETER = "MapProgress";

        public MapProgressStateEnum MapProgressState { get; set; }

        public enum MapProgressStateEnum
        {
            value,
            stopped,
            pausing,
            running

        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Value { get; set; }
    }
}
