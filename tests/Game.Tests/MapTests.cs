using UnityEngine;
using Xunit;

public class MapTests
{
	/// <summary>
	/// The battle map as Map builds it: the map texture's red channel is the ground height (the
	/// terrain generator's blocks, read back by Map's raycasts), green and blue the map objects.
	/// A unit's path goes around a ridge it can't climb and avoids the dearer forest; a steep
	/// pillar gets a rock no unit can enter.
	/// </summary>
	[Fact]
	public void UnitPathFollowsTheTerrainHeightsAndMapObjects()
	{
		TestKit.Fresh();

		Texture2D tex = new Texture2D(8, 8);
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 8; y++)
				tex.SetPixel(x, y, new Color(0.2f, 0, 0));		// height 4, empty
		foreach (int y in new int[] { 2, 3, 4 })
			tex.SetPixel(3, y, new Color(0.4f, 0, 0));		// a ridge of height 8
		tex.SetPixel(2, 5, new Color(0.2f, 0.5f, 0));		// forest on the way round south
		tex.SetPixel(3, 5, new Color(0.2f, 0.5f, 0));
		tex.SetPixel(5, 5, new Color(1f, 0, 0));			// a pillar of height 20
		tex.Apply();

		GameObject terrain = new GameObject("Terrain");
		((Renderer)terrain.AddComponent(typeof(MeshRenderer))).sharedMaterial = Resources.Load("Terrain/Teren_green") as Material;
		TerrainGenerator gen = (TerrainGenerator)terrain.AddComponent(typeof(TerrainGenerator));
		gen.rockChance = 1;
		Map map = (Map)new GameObject("Map").AddComponent(typeof(Map));
		map.tex = tex;
		map.terrain = terrain;
		new GameObject("UnitManager").AddComponent(typeof(UnitManager));
		EngineHost.Frames(4);

		Assert.Equal(8f, Map.GetHCube(new Vector3(3, 3, -6)), 3);
		Assert.Equal(eMapObject.forest, Map.Get(2, 5));
		Assert.Equal(eMapObject.noMove, Map.Get(5, 5));

		GameObject go = new GameObject("Infantry");
		go.SetActive(false);
		Unit unit = (Unit)go.AddComponent(typeof(Unit));
		unit.type = eUnitType.infantry;
		unit.party = eParty.player;
		unit.SetPos(new Vector3(1, 3, -4));
		UnitManager.Register(unit);
		Assert.Equal(5f, unit.transform.position.y, 3);		// on the ground, 1 above

		Vector3 end = new Vector3(5, 3, -8);
		Vector3[] path = Map.GetPath(unit.GetPos(), end, unit.type, unit.party, unit);
		Assert.Equal(end, path[path.Length - 1]);
		Vector3 at = unit.GetPos();
		foreach (Vector3 p in path)
		{
			Assert.Equal(1, Map.Distance(at, p));
			Assert.True(Map.MoveHeightDiff(at, p) <= Map.maxHDiff);
			Assert.Equal(eMapObject.empty, Map.Get(p));
			at = p;
		}
		Assert.Equal(6, path.Length);
	}

	/// <summary>
	/// A map with no texture stands on the scene's own ground: Map still fills its grid, the hexes
	/// inside the border ring empty at the ground's height, the ring round them no-move.
	/// </summary>
	[Fact]
	public void MapWithoutTextureFillsItsGrid()
	{
		TestKit.Fresh();
		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("ground");
		ground.transform.position = new Vector3(100, 1, 100);
		ground.transform.localScale = new Vector3(400, 4, 400);
		ground.AddComponent(typeof(BoxCollider));
		Map map = (Map)new GameObject("Map").AddComponent(typeof(Map));
		map.terrain = new GameObject("Terrain");
		EngineHost.Frames(4);

		Assert.Equal(eMapObject.empty, Map.Get(3, 3));
		Assert.Equal(3f, Map.GetHCube(new Vector3(3, 3, -6)), 3);
		Assert.Equal(eMapObject.noMove, Map.Get(Map.sizeX - 1, 3));
		Assert.Equal(eMapObject.noMove, Map.Get(3, Map.sizeY - 1));
	}
}
