/// <summary>
/// Needs: raw, processed, and in or out flows of people, tourism and business.
/// </summary>
public enum PossibleNeeds
{
    nothing,
    raw,
    proc,
    tourismOut,
    tourismIn,
    peopleOut,
    peopleIn,
    businessOut,
    businessIn,
    resource9,
    resource10,
}
