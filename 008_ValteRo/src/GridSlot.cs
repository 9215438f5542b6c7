/*
 * Passes a stored grid step to a stored design viewport after a delay. Start sleeps two seconds,
 * then calls OnGridStepChange only if a viewport is set and the step is positive; an interrupt
 * during the sleep ends it without notifying. Init interrupts gridThread through Stop before
 * replacing both values.
 */
using System;
using System.Threading;
using RalnefenUnfoldCore;

namespace ValteRo
{
class GridSlot
{
    private static System.Random randomGenerator = new System.Random();
    public static Thread gridThread = null;
    private static int iGridStep;
    private static UCFDesign dv;

    public static void Start()
    {
        try
        {
            Thread.Sleep(2000);
        }
        catch (ThreadInterruptedException)
        {
            return;
        }

        if (dv != null && iGridStep > 0)
        {
            dv.OnGridStepChange(iGridStep);
        }

        gridThread = null;
    }

    public static void Init(UCFDesign viewport, int iStep)
    {
        Stop();

        dv = viewport;
        iGridStep = iStep;
    }

    private static void Stop()
    {
        if (gridThread != null)
        {
            gridThread.Interrupt();

            gridThread = null;
        }
    }

}//End of_class
}//End of ns
