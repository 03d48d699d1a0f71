/*
 * Holds the player's item counts in the inspector-filled Items array and reads and writes each one
 * by its name from ItemNames. All lookups search the array linearly and stop at the first entry
 * with a matching Name. An unknown name reads as 0 and is ignored by writes. Serialize and
 * Deserialize move the thirteen named counts to and from a Hashtable keyed by the same names.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ItemInfo
{
	public string Name;
	public int Price;
	public int Count;
	public bool IsBuyable;
}

/// <summary>
/// These strings must match the Name fields set in Items, or every lookup for that item misses.
/// </summary>
public class ItemNames
{
	public const string GoldTicket = "GoldTicket";
	public const string Train01_A = "Train01_A";
	public const string Train01_B = "Train01_B";
	public const string Train01_C = "Train01_C";
	public const string Train04_A = "Train04_A";
	public const string Train02_A = "Train02_A";
	public const string Train02_B = "Train02_B";
	public const string Train02_C = "Train02_C";
	public const string Train04_B = "Train04_B";
	public const string Train05_C = "Train05_C";
	public const string Train05_A = "Train05_A";
	public const string Train05_B = "Train05_B";
	public const string AdsRemover = "AdsRemover";
}

public class ItemController : EL_Singleton<ItemController> {

	public ItemInfo[] Items;

	public int GetItemCount(string name)
	{
		for(int i=0;i<Items.Length;i++)
		{
			if(Items[i].Name == name)
			{
				return Items[i].Count;
			}
		}
		
		// An unlisted name reads as 0, the same as an item with no count.
		return 0;
	}	
	
	public void AddItem(string name, int count)
	{
		for(int i=0;i<Items.Length;i++)
		{
			if(Items[i].Name == name)
			{
				// Counts are not clamped, so removing 3 from 1 leaves -2.
				Items[i].Count += count;
				break;
			}
		}
	}

	public void RemoveItem(string name, int count)
	{
		// Passes a negated count, so an unknown name is ignored here too.
		AddItem(name, -count);
	}

	private void SetItemCount(string name, int count)
	{
		for(int i=0;i<Items.Length;i++)
		{
			if(Items[i].Name == name)
			{
				Items[i].Count = count;
				break;
			}
		}
	}

	protected override void Initialize()
	{
	}

	public void InitializeData()
	{
	}

	/// <summary>
	/// The keys are the ItemNames constants, which Deserialize reads back by the same names.
	/// </summary>
	public Hashtable Serialize()
	{
		Hashtable savePack = new Hashtable();
		
		savePack[ItemNames.GoldTicket] = GetItemCount(ItemNames.GoldTicket);
		savePack[ItemNames.Train05_A] = GetItemCount(ItemNames.Train05_A);
		savePack[ItemNames.Train05_B] = GetItemCount(ItemNames.Train05_B);
		savePack[ItemNames.Train01_A] = GetItemCount(ItemNames.Train01_A);
		savePack[ItemNames.Train01_B] = GetItemCount(ItemNames.Train01_B);
		savePack[ItemNames.Train01_C] = GetItemCount(ItemNames.Train01_C);
		savePack[ItemNames.Train04_A] = GetItemCount(ItemNames.Train04_A);
		savePack[ItemNames.Train02_A] = GetItemCount(ItemNames.Train02_A);
		savePack[ItemNames.Train02_B] = GetItemCount(ItemNames.Train02_B);
		savePack[ItemNames.Train02_C] = GetItemCount(ItemNames.Train02_C);
		savePack[ItemNames.Train04_B] = GetItemCount(ItemNames.Train04_B);
		savePack[ItemNames.Train05_C] = GetItemCount(ItemNames.Train05_C);

		savePack[ItemNames.AdsRemover] = GetItemCount(ItemNames.AdsRemover);

		return savePack;
	}
	
	public void Deserialize(Hashtable loadData)
	{
		// A missing key returns null from the Hashtable, and Convert.ToInt32(null) is 0, so absent
		// entries reset their counts to zero.
		SetItemCount(ItemNames.GoldTicket,System.Convert.ToInt32( loadData[ItemNames.GoldTicket] ) );
		SetItemCount(ItemNames.Train05_A, System.Convert.ToInt32(loadData[ItemNames.Train05_A]) );
		SetItemCount(ItemNames.Train05_B, System.Convert.ToInt32(loadData[ItemNames.Train05_B]) );
		SetItemCount(ItemNames.Train01_A, System.Convert.ToInt32(loadData[ItemNames.Train01_A]) );
		SetItemCount(ItemNames.Train01_B, System.Convert.ToInt32(loadData[ItemNames.Train01_B]) );

		SetItemCount(ItemNames.Train01_C, System.Convert.ToInt32(loadData[ItemNames.Train01_C]) );
		SetItemCount(ItemNames.Train04_A, System.Convert.ToInt32(loadData[ItemNames.Train04_A]) );
		SetItemCount(ItemNames.Train02_A, System.Convert.ToInt32(loadData[ItemNames.Train02_A]) );
		SetItemCount(ItemNames.Train02_B, System.Convert.ToInt32(loadData[ItemNames.Train02_B]) );
		SetItemCount(ItemNames.Train02_C, System.Convert.ToInt32(loadData[ItemNames.Train02_C]) );

		SetItemCount(ItemNames.Train04_B, System.Convert.ToInt32(loadData[ItemNames.Train04_B]) );
		SetItemCount(ItemNames.Train05_C, System.Convert.ToInt32(loadData[ItemNames.Train05_C]) );
		SetItemCount(ItemNames.AdsRemover, System.Convert.ToInt32(loadData[ItemNames.AdsRemover]) );
	}
}
