public sealed class Simulators
{
    public enum SimulatorKind
    {
        FSX,
        v4,
        v5,
        v6,
        MSFS,
        MSFS2024,
        None
    }
}
