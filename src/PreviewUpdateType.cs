/// <summary>
/// Selects a full preview update or one limited to arrows, lines or chambers.
/// </summary>
public enum PreviewUpdateType {
    Full,
    ArrowOnly,
    LineOnly,
    ChamberOnly
}
