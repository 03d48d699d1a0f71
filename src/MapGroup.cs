using UnityEngine;

/// <summary>
/// Holds the map value labels; Refresh does not update them.
/// </summary>
public class MapGroup : MonoBehaviour
{
    public exSpriteFont ValuePopulation;
    public exSpriteFont ValueProdution;
    public exSpriteFont ValueDevelopment;
    public exSpriteFont ValueBusiness;

    public void Refresh()
    {
    }
}
