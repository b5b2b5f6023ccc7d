/*
 * Runs the same sampling fit as the 2D version on Vector3 points. Up to 200 trials each take two
 * distinct points, form a Line3 from the first point and the unit direction to the second, and
 * count the other points closer than thres. The best line is kept, clipped to the parameter range
 * of its inliers, and exposed with those inliers through public fields. Null is returned when the
 * input is empty or no trial found enough inliers.
 */
using MyGeometry;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NumericalRecipes
{
    public class RansacLine3d
    {
        public RansacLine3d(double thres_, double probability_)
        {
            thres = thres_;
            probability = probability_;
        }
        public RansacLine3d()
        {
            // With the default, a point must lie within 5e-5 units of a candidate line to count,
            // far tighter than the 2D default of 5.
            thres = 5e-5;
            probability = 0.9;
        }
        public Line3 Estimate(List<Vector3> points)
        {
            inliers.Clear();
            bestline = null;
            int iterationNum = 200;
            if (points.Count == 0)
            {
                return null;
            }

            System.Random rand = new System.Random();
            Vector3 p1 = new Vector3();
            Vector3 p2 = new Vector3();
            // A candidate needs at least three inliers besides its sample pair; otherwise inliers
            // stays empty and bestline stays null.
            int bestCount = 2;
            for (int i = 0; i < iterationNum; ++i)
            {
                p1 = points[rand.Next(points.Count)];
                p2 = points[rand.Next(points.Count)];
                if (p1 == p2)
                {
                    continue;
                }

                // Unity's Vector3 equality is approximate, so the skip above also drops pairs
                // closer than about 1e-5, which keeps p2 - p1 from being zero before it is
                // normalized.
                Line3 line = new Line3(p1, (p2 - p1).normalized);
                List<Vector3> temporaryInliers = new List<Vector3>();
                int count = 0;
                for (int j = 0; j < points.Count; ++j)
                {
                    if (points[j] != p1 && points[j] != p2 && line.DistanceToLine(points[j]) < thres)
                    {
                        temporaryInliers.Add(points[j]);
                        ++count;
                    }
                }

                if (count > bestCount)
                {
                    bestCount = count;
                    bestline = line.Copy();
                    inliers.Clear();
                    foreach (Vector3 p in temporaryInliers)
                    {
                        inliers.Add(p);
                    }
                }

                if (count >= probability * points.Count)
                {
                    break;
                }
            }

            if (inliers.Count != 0)
            {
                double minT = double.MaxValue;
                double maxT = double.MinValue;
                foreach (Vector3 point in inliers)
                {
                    // The smallest and largest t over the inliers become the segment ends through
                    // SetPoints. For inliers at t = -2, 0.5 and 3, the segment runs from t = -2 to
                    // t = 3.
                    double t = bestline.ComputeT(point);
                    if (t > maxT)
                    {
                        maxT = t;
                    }
                    if (t < minT)
                    {
                        minT = t;
                    }
                }
                bestline.SetPoints((float)minT, (float)maxT);
            }
            if (bestline != null && bestline.start.x != double.NaN && bestline.start.y != double.NaN && bestline.start.z != double.NaN &&
                bestline.end.x != double.NaN && bestline.end.y != double.NaN && bestline.end.z != double.NaN
                && !Utility.IsNull(bestline.start) && !Utility.IsNull(bestline.end))
            {
                return bestline;
            }
            else
            {
                return null;
            }
        }

        public Line3 bestline = null;
        public List<Vector3> inliers = new List<Vector3>();
        private double thres;
        private double probability;
    }
}
