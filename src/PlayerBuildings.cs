/// <summary>
/// Player buildings: three tiers each of housing, shop and office, plus a factory.
/// </summary>
public enum PlayerBuildings
{
    nothing,
    house,
    apartment,
    mansion,
    localStore,
    supermarket,
    deptStore,
    smallOffice,
    medOffice,
    bigOffice,
    factory
}
