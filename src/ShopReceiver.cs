/// <summary>
/// The store's item requests. GUIShopPanel casts a RequestID to int for Native.RequestPurchase, so
/// the values (Ticket1 = 0 .. ADS = 7) are the item indices the store is asked for.
/// Nothing in src receives a store answer, so only the ids are kept here.
/// </summary>
public class ShopReceiver
{
	public enum RequestID
	{
		Ticket1,
		Ticket2,
		Ticket3,
		Ticket4,
		Ticket5,
		Train1,
		Train2,
		ADS
	}
}
