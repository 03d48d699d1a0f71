/// <summary>
/// Bit flags that combine with |; Nothing (0) means no factor.
/// </summary>
[System.Flags]
public enum CityUnhappyFactors
{
   Nothing   = 0,
   People    = 1 << 0,
   Raw       = 1 << 1,
   Tourism   = 1 << 2,
   Business  = 1 << 3,
}
