/// <summary>
/// Load slot contexts: in game or from the start menu.
/// </summary>
public enum LoadSlotType
{
    InGame,
    StartMenu
,}
