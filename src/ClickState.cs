/// <summary>
/// Click phases, declared as nothing, start, down and finish.
/// </summary>
public enum ClickState
{
    nothing,
    start,
    down,
    finish
,}
