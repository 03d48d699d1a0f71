using System;

[Serializable]
public class CityNameSizeSet
{
    /// <summary>
    /// Serialized field; renaming it drops the value stored under the old name.
    /// </summary>
    public int		   CityPopulation;
    public string 	   CityNameKey;       // The ID of the City Name, to distinguish it from other CityName s
}
