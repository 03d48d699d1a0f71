using UnityEngine;

/// <summary>
/// Always is 0, so a default-initialised field means a message that stays shown.
/// </summary>
public enum BoardMessageType {
	
	Always,		//表示され続けるメッセージ
	Consume,	//消費されるメッセージ
}
