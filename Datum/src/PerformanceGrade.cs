/*
 * The two grades a task's measurement can get: pass or fail.
 */
namespace Datum
{
    public enum PerformanceGrade
    {
        enPass,
        enFail
    }
}
