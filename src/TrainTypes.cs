/// <summary>
/// Train kinds: eight passenger trains, two resource trains, or nothing.
/// </summary>
public enum TrainTypes
{
    nothing,
    passengerTrain1,
    passengerTrain2,
    passengerTrain3,
    passengerTrain4,
    passengerTrain5,
    passengerTrain6,
    passengerTrain7,
    passengerTrain8,
    resourceTrain1,
    resourceTrain2
,}
