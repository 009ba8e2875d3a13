/*
 * Enumerates four chamber routing modes, with Center as the default zero value.
 */
namespace DrainPlan {
    public enum ChamberRoutingMode {
        Center,
        LinearPorts,
        Terminal,
        EdgeBounds
    }
}
