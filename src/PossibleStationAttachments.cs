/// <summary>
/// What a station can attach to: a city, a raw site or a processed site.
/// </summary>
public enum PossibleStationAttachments
{
    nothing,
    city,
    rawSite,
    procSite
,}
