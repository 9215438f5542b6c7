/*
 * Declares a class that has no members and no behavior.
 */
namespace CAMData.CAMTrajectory
{
    public class TRInsertTrajectory
    {
    }
}
