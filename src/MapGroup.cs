using UnityEngine;

/// <summary>
/// Holds the map value labels; Refresh shows the totals Level01GlobalRules keeps in GlobalObjects.
/// </summary>
public class MapGroup : MonoBehaviour
{
    public exSpriteFont ValuePopulation;
    public exSpriteFont ValueProdution;
    public exSpriteFont ValueDevelopment;
    public exSpriteFont ValueBusiness;

    public void Refresh()
    {
        GlobalObjects totals = GlobalObjects.GetInstance();
        ValuePopulation.text = totals.TotalPopulationCount.ToString();
        ValueProdution.text = totals.TotalProduction.ToString();
        ValueDevelopment.text = totals.TotalCityCount.ToString();
        ValueBusiness.text = totals.TotalBusiness.ToString();
    }
}
