using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The terrain zone of each grid cell (10 by 10 units), read once from the data file
/// TerrainGrid.txt that is built into the assembly. Zones in order: 0 is outside the camera's
/// area, below 3 nothing may be built, and only ZONE_INLAND takes stations and buildings.
/// </summary>
public static class TerrainGrid
{
	public enum TerrainType : byte
	{
		UNBUILDABLE = 0,	// outside the map: no camera, no track
		CAMERA_ONLY = 1,	// the camera may pass, nothing is built
		// 2: track may cross, no station or building (the code gives it no name)
		ZONE_INLAND = 3
	}

	// The map's first cell and its size in cells; a width of 0 (no size in the file) means no edge.
	private static int sMinX;
	private static int sMinZ;
	private static int sWidth;
	private static int sDepth;
	// Rows of zone digits from the map's first cell: row z - sMinZ, character x - sMinX. Other
	// characters say nothing.
	private static List<string> sRows;

	private static void Load()
	{
		sRows = new List<string>();
		Stream stream = typeof(TerrainGrid).Assembly.GetManifestResourceStream("TerrainGrid.txt");
		if (stream == null)
		{
			return;
		}

		bool sizeRead = false;
		using (StreamReader reader = new StreamReader(stream))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (!sizeRead)
				{
					string[] size = line.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
					sMinX = int.Parse(size[0]);
					sMinZ = int.Parse(size[1]);
					sWidth = int.Parse(size[2]);
					sDepth = int.Parse(size[3]);
					sizeRead = true;
				}
				else
				{
					sRows.Add(line);
				}
			}
		}
	}

	public static TerrainType GetTerrainZone(int gridX, int gridZ)
	{
		if (sRows == null)
		{
			Load();
		}

		int x = gridX - sMinX;
		int z = gridZ - sMinZ;
		if (sWidth > 0 && (x < 0 || z < 0 || x >= sWidth || z >= sDepth))
		{
			return TerrainType.UNBUILDABLE;
		}

		if (z >= 0 && z < sRows.Count && x >= 0 && x < sRows[z].Length)
		{
			char c = sRows[z][x];
			if (c >= '0' && c <= '9')
			{
				return (TerrainType)(c - '0');
			}
		}
		return TerrainType.ZONE_INLAND;
	}

	public static TerrainType GetTerrainZone(Vector3 worldPos)
	{
		Vector3 grid = GridArithmetic.GetGridFromLocation(worldPos);
		return GetTerrainZone((int)grid.x, (int)grid.z);
	}
}
