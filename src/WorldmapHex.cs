/*
 * Map tile for the world map. After two frames it writes the field type for its index into
 * Worldmap, and it draws itself as a hex mesh with UVs from an atlas of hex icons. UpdateNow sets
 * a flag shared by all hexes, so on their next Update every hex reads its field back, maps it to
 * an atlas index and rebuilds its mesh if the index changed. A coroutine clears the flag one frame
 * later, so every hex sees it for one frame.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class WorldmapHex : MonoBehaviour
{
    public float hexSize = 5.0f;
    public int hexesOnTexture = 5;

    public int index;

    private Mesh ownMesh;

    [NonSerialized]
    private static bool updateIcons = false;

    /// <summary>
    /// Four triangles fanned from vertex 0 across the six outer vertices.
    /// </summary>
    private int[] trs = new int[]{ 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5 };

    /// <summary>
    /// Maps an eField value to the atlas index drawn for it; canUpdate, indexed the same way, says
    /// whether that field may change the tile.
    /// </summary>
    [NonSerialized]
    public static int[] field2Index = new int[]{ 0, 13, 20, 11, 1, 15, 12, 16, 5, 14, 3, 22, 21, 24 };
    [NonSerialized]
    public static int[] canUpdate = new int[] { 1, 0, 1, 1, 0, 1, 1, 1, 1, 1, 0, 1, 1, 1 };
    [NonSerialized]
    public static eField[] index2Field = new eField[]{ eField.empty,eField.river,eField.river,eField.lake, eField.empty,eField.mine,eField.river,eField.river,
                                                        eField.river,eField.river,eField.village,eField.hills,eField.town,eField.mountains,eField.capitol,
                                                        eField.village,eField.castle,eField.mountains,eField.mountains,eField.empty,eField.forest,eField.hillsEmpty,
                                                        eField.hillsRich,eField.mountains,eField.forestSmall,eField.mountains,eField.mountains,eField.mountains,eField.mountains,
                                                        eField.mountains, eField.mountains, eField.mountains, eField.mountains };

    public static void UpdateNow()
    {
        updateIcons = true;
    }

    private IEnumerator ClearUpdate()
    {
        yield return null;
        updateIcons = false;
    }

    public virtual IEnumerator Start()
    {
        yield return null;
        yield return null;
        // An index past the table falls back to 0.
        if (index >= index2Field.Length) index = 0;
        Worldmap.SetField(Map.World2Cube(transform.position), (int)index2Field[index]);
    }

    public virtual void Update()
    {
        if (!updateIcons)
            return;
        // Every hex that sees the flag starts this coroutine; all of them clear the flag on the
        // following frame.
        StartCoroutine_Auto(ClearUpdate());

        eField f = Worldmap.GetField(Map.World2Cube(transform.position));
        if(f == eField.mine)Debug.Log("mine1");
        // Fields with canUpdate 0 keep the tile they have.
        if (canUpdate[(int)f] < 1) return;
        int newIndex = field2Index[(int)f];
        if (f == eField.mine) Debug.Log("mine2 " + newIndex);
        if (newIndex == index)return;
        if(f == eField.mine) Debug.Log("mine3");
        index = newIndex;
        GenerateMesh();
    }

    public virtual void GenerateMesh()
    {
        MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
        if (filter == null)
        {
            Debug.LogError("MeshFilter not found!");
            return;
        }

        // Pointy-top hex: r is half the width and r1 the corner radius hexSize/√3. A hexSize of 5
        // gives r = 2.5 and r1 ≈ 2.887.
        float r = hexSize / 2.0f;
        float r1 = hexSize / Mathf.Sqrt(3.0f);

        Vector3[] vs = new Vector3[6];
        vs[0] = new Vector3(-r, 0, r1 / 2);
        vs[1] = new Vector3(0, 0, r1);
        vs[2] = new Vector3(r, 0, r1 / 2);
        vs[3] = new Vector3(r, 0, -r1 / 2);
        vs[4] = new Vector3(0, 0, -r1);
        vs[5] = new Vector3(-r, 0, -r1 / 2);

        // Atlas cells are 1/hexesOnTexture wide, rows are 1.5*r1 apart, and odd rows are shifted
        // by half a cell. With 5 per row, index 7 gives r = 0.1, x = 0.2 + 0.1 = 0.3 and y = 2 *
        // 0.1155 * 1.5 ≈ 0.346.
        r = 0.5f / hexesOnTexture;
        r1 = (r * 2) / Mathf.Sqrt(3);
        float x = r*2 * (index % hexesOnTexture);
        float y =(1+(index / hexesOnTexture)) * r1 * 1.5f;
        if (index / hexesOnTexture % 2 > 0) x += r;

        Vector2[] uvs = new Vector2[6];
        uvs[0] = new Vector2(x, y);
        uvs[1] = new Vector2(x + r, y + r1 / 2);
        uvs[2] = new Vector2(x + r * 2, y);
        uvs[3] = new Vector2(x + r * 2, y - r1);
        uvs[4] = new Vector2(x + r, y - r1 * 1.5f);
        uvs[5] = new Vector2(x, y - r1);

        // A new mesh per hex, so changing one tile doesn't affect others; made once and reused.
        if (!ownMesh) filter.mesh = ownMesh = new Mesh();
        Mesh mesh = filter.sharedMesh;
        // Clears the old data before the new vertex, UV and triangle arrays are assigned.
        mesh.Clear();
        mesh.vertices = vs;
        mesh.uv = uvs;
        mesh.triangles = trs;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds(); 
    }

    public virtual void Main()
    {}
}
