using CircuitSimulator.Components;
using System.Windows.Forms;

namespace CircuitSimulator
{
    // This is a delegate function definition. All event callbacks have to be of this type
    internal delegate SimResult EventCallBack(double time);

    /// <summary>
    /// STORESAMPLE logs a row once reporting is on, FINISHED ends the current slice, and CONTINUE
    /// does neither.
    /// </summary>
    internal enum SimResult
    {
        STORESAMPLE,
        FINISHED,
        CONTINUE
    }
}
