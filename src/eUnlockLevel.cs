/// <summary>
/// The ints the UnlockManager arrays store per index; the same values as GUICard's Status
/// constants (0 locked .. 3 complete), so the order must not change.
/// </summary>
public enum eUnlockLevel
{
	Locked,
	Open,
	New,
	Complete
}
