/// <summary>
/// Objects that can be selected: a station or a train.
/// </summary>
public enum SelectableObjectType
{
    Station,
    Train

,}
