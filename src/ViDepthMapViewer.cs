using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Reads the Vi camera's reprojected depth text files. refineJoints indexes the result as
/// [480, 640]: a file line per first index, which is an image column of the 480-wide depth image,
/// and the 640 values of a line are that column's rows.
/// </summary>
public class ViDepthMapViewer
{
    /// <summary>
    /// One text line per row of the array, whitespace-separated depths in metres, read in the
    /// invariant culture. Blank lines are skipped; a short line leaves its missing values at 0.
    /// </summary>
    public static float[,] LoadViDepth(string path)
    {
        List<float[]> rows = new List<float[]>();
        int cols = 0;
        foreach (string line in File.ReadAllLines(path))
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            float[] row = new float[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                row[i] = float.Parse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            rows.Add(row);
            cols = Math.Max(cols, row.Length);
        }

        float[,] depthMap = new float[rows.Count, cols];
        for (int r = 0; r < rows.Count; r++)
        {
            for (int c = 0; c < rows[r].Length; c++)
            {
                depthMap[r, c] = rows[r][c];
            }
        }
        return depthMap;
    }

    /// <summary>
    /// Returns a new array with the rows in reverse order: row 0 becomes the last one.
    /// </summary>
    public static float[,] FlipDepthMap(float[,] m)
    {
        int rows = m.GetLength(0);
        int cols = m.GetLength(1);
        float[,] flipped = new float[rows, cols];
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                flipped[rows - r - 1, c] = m[r, c];
            }
        }
        return flipped;
    }
}
