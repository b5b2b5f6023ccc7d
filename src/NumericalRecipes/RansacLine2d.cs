/*
 * Fits a 2D line to noisy points by random sampling. Each trial draws two points, builds a Line2
 * through them and counts the other points within thres of it, keeping the best-scoring line and
 * its inliers. The winning line is then trimmed to the span of its inliers. Both the line and the
 * inlier list are left in public fields for the caller to read after Estimate returns.
 */
using MyGeometry;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NumericalRecipes
{
    public class RansacLine2d
    {
        /// <summary>
        /// thres is a distance in the points' own units; probability is the fraction of all points
        /// that must be inliers to end the search early.
        /// </summary>
        public RansacLine2d(double thres_, double probability_)
        {
            thres = thres_;
            probability = probability_;
        }
        public RansacLine2d()
        {
            thres = 5;
            probability = 0.9;
        }
        public Line2 Estimate(List<Vector2> points)
        {
            inliers.Clear();
            bestline = null;
            int iterationNum = 200;
            if (points.Count == 0)
            {
                return null;
            }

            System.Random rand = new System.Random();
            Vector2 p1 = new Vector2();
            Vector2 p2 = new Vector2();
            // Starting at 2 means a trial only wins if more than two points besides its own sample
            // pair lie within thres. If no trial does, inliers stays empty and Estimate returns
            // null.
            int bestCount = 2;
            bestline = null;
            for (int i = 0; i < iterationNum; ++i)
            {
                // Indices are drawn with replacement from an unseeded Random, so results can
                // differ between runs. A pair with equal coordinates is skipped because it defines
                // no line.
                p1 = points[rand.Next(points.Count)];
                p2 = points[rand.Next(points.Count)];
                if (p1 == p2)
                {
                    continue;
                }

                //计算直线方程
                Line2 line = new Line2(p1, p2);
                List<Vector2> temporaryInliers = new List<Vector2>();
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
                    bestline = new Line2(line);
                    inliers.Clear();
                    foreach (Vector2 p in temporaryInliers)
                    {
                        inliers.Add(p);
                    }
                }

                // With probability 0.9 and 100 points, a trial with 90 or more inliers stops the
                // loop before all 200 iterations run.
                if (count >= probability * points.Count)
                {
                    break;
                }
            }

            if (inliers.Count != 0)
            {
                double minT = double.MaxValue;
                double maxT = double.MinValue;
                foreach (Vector2 point in inliers)
                {
                    // ComputeT gives each inlier's parameter along the line, and SetPoints uses
                    // the smallest and largest to cut the line to the segment covering the
                    // inliers. That segment does not count the two sample points.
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
            if (bestline != null && inliers.Count() > 0)
            {
                return bestline;
            }
            else
            {
                return null;
            }
        }
        public Line2 bestline = null;
        public List<Vector2> inliers = new List<Vector2>();
        private double thres;
        private double probability;
    }
}
