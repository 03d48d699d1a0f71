/// <summary>
/// Passenger kinds: people, tourism and business.
/// </summary>
public enum PossiblePassengers
{
    People,
    Tourism,
    Business
,}
