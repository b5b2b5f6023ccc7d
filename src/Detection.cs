/*
 * Holds one camera's keypoints as Vector3 values: x and y are image coordinates and z is returned
 * as confidence. Both properties build a new list on every access, so cache the result inside
 * loops.
 */
using System.Collections.Generic;
using UnityEngine;

public class Detection {
    public int cam_id;
    public List<Vector3> keypoint;
    public Detection(int id, List<Vector3> points) {
        cam_id = id;
        keypoint = new List<Vector3>(points);
    }

    public List<Vector2> points {
        get {
            var ps = new List<Vector2>();
            foreach (var p in keypoint) {
                ps.Add(new Vector2(p.x, p.y));
            }
            return ps;
        }
    }

    public List<float> confidence {
        get {
            var cs = new List<float>();
            foreach (var p in keypoint) {
                cs.Add(p.z);
            }
            return cs;
        }
    }
}
