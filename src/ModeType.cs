/*
 * Names the two situational modes that SetCPU_SituationalMode accepts.
 */
namespace EVVELIA
{
    public enum ModeType
    {
        normal,
        performance
    }
}
