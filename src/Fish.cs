/*
 * Copies the local positions and Euler angles of the Path transforms, in order, into two arrays
 * and stores WuKong.PathControlPointGenerator's result for each in PathPos and PathRot.
 */
using System;
using UnityEngine;
using BelteMex.Tween;

[Serializable]
public class Fish {
    public Transform FishObj;
    public Transform[] Path;
    public Vector3[] PathPos, PathRot;
    public TweenParameter FTween;

    public void FishSwimPath() {
        Vector3[] pos = new Vector3[Path.Length];
        Vector3[] rot = new Vector3[Path.Length];
        for (int i = 0; i < Path.Length; i++) {
            pos[i] = Path[i].localPosition;
            rot[i] = Path[i].localEulerAngles;
        }
        PathPos = WuKong.PathControlPointGenerator(pos);
        PathRot = WuKong.PathControlPointGenerator(rot);
    }
}
