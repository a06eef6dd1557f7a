/*
 * Places Anchor's children row by row: row r takes up to columnCount[r] children, Width[r] apart
 * and centred on x 0, each row Height below the last at z -1 - r. It stops once every child is
 * placed.
 */
using UnityEngine;

public class UIAlignRows : MonoBehaviour
{
	public Transform Anchor;
	public float[] Width;
	public float Height;
    public int[] columnCount;

    public void Add (GameObject obj)
	{
		obj.transform.parent = Anchor;
	}

    public void Arrange()
    {
        int i = 0;
        float x = 0, y = 0;

        int num_children = Anchor.childCount;

        for (int rowIndex = 0; rowIndex < columnCount.Length; rowIndex++)
        {
            int maxColumnSize = columnCount[rowIndex];

            int limit = maxColumnSize <= num_children ? maxColumnSize : num_children;

            // Centres the row; 3 items at Width 100 start at x -100.
            x = (-limit + 1) / 2f * Width[rowIndex];

            for (int columnIndex = 0; columnIndex < limit; columnIndex++)
            {
                Transform t = Anchor.GetChild(i);
                t.localPosition = new Vector3(x, y, -1 - rowIndex);
                i++;

                x += Width[rowIndex];

                if (i >= Anchor.childCount)
                    return;
            }

            num_children -= limit;

            y -= Height;
        }
    }
}
