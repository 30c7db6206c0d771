/*
 * Holds process-wide counters as public static ints that start at zero; other code updates and
 * reads them directly.
 */
namespace Core
{
    public class Statistics
    {
        public static int TotalPlayed;
        public static int NearDeath;
        public static int Death;
        public static int VoidFalls;
        public static int Jumps;
        public static int RewindUsed;
        public static int LowGravityUsed;
        public static int FreezeTimeUsed;
        public static int RechargeUsed;
        public static int VisualizeUsed;
        public static int ProjectionUsed;
    }
}
