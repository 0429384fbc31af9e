/*
 * Refreshes readings across a hardware tree: the computer is traversed, and each hardware item
 * updates itself before visiting its sub-hardware recursively, while sensors and parameters are
 * ignored.
 */
using LibreHardwareMonitor.Hardware;

namespace CynoRo.HardwareMonitor;

public class UpdateVisitor : IVisitor
{
    public void VisitComputer(IComputer computer)
    {
        computer.Traverse(this);
    }

    public void VisitHardware(IHardware hardware)
    {
        hardware.Update();

        foreach (var subHardware in hardware.SubHardware)
            subHardware.Accept(this);
    }

    public void VisitParameter(IParameter parameter)
    {
        // Not used
    }

    public void VisitSensor(ISensor sensor)
    {
        // Not used
    }
}
