/// <summary>
/// residential is 0, commercial is 1 and rural is 2. A default field reads as residential.
/// </summary>
public enum buildingZones

{
    

    //居住ゾーンに建てられた建物

    residential,

    

    //商業ゾーンに建てられた建物

    commercial,

    

    //生産ゾーンに建てられた建物

    rural

,}
