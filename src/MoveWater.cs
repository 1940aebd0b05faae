/*
 * Keeps the water plane under the camera by snapping it to a 10-unit grid, and shows it only while
 * the water-table setting is on.
 */
using UnityEngine;

[System.Serializable]
public class MoveWater : MonoBehaviour
{

    float y;
    public int X, Z;

    public virtual void Awake()
    {
        y = this.transform.position.y;
    }

    public virtual void Update()
    {
        if (!CameraMove.t)
            return;

        this.renderer.enabled = MUI_data.Get(eCheck.waterTable);

        if (!this.renderer.enabled)
            return;

        float x = CameraMove.t.position.x;
        float z = CameraMove.t.position.z;

        // The int cast truncates toward zero: a camera at x 37, z -4 gives cell (3, 0) and puts
        // the plane at (30, y, 50).
        int cellX = (int)(x / 10);
        int cellZ = (int)(z / 10);

        if (X != cellX || Z != cellZ)
        {
            X = cellX;
            Z = cellZ;
            this.transform.position = new Vector3
                (X * 10, y, Z * 10 + 50);
        }
    }

    public virtual void Main() { }
}
