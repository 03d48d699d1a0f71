using UnityEngine;

public static class StringParser {

	/// <summary>
	/// Parses the vector3.
	/// </summary>
	/// <returns>
	/// The vector3.
	/// </returns>
	/// <param name='sourceString'>
	/// Source string.
	/// </param>
	public static Vector3 ParseVector3(string sourceString){
		//take the brackets off the front and end of the string
		string vectorString = sourceString.Substring(1, sourceString.Length - 2);
		Vector3 vector;
		string[] parts = vectorString.Split(',');
		string tempString = parts[0];
		float tempFloat;
		bool success = float.TryParse(tempString, out tempFloat);
		if(success)
			vector.x = tempFloat;
		else{
			return new Vector3(-1, -1, -1);
		}
		
		tempString = parts[1];
		success = float.TryParse(tempString, out tempFloat);
		if(success)
			vector.y = tempFloat;
		else{
			return new Vector3(-1, -1, -1);
		}
		
		tempString = parts[2];
		success = float.TryParse(tempString, out tempFloat);
		if(success)
			vector.z = tempFloat;
		else{
			return new Vector3(-1, -1, -1);
		}
		
		return vector;
	}
}
