 using System.Collections.Generic;
 using System.Linq;
 using UnityEngine;
 
 public static class Math3D {
   /// <summary>
   /// Gives the launch velocity that reaches the target after the given time under Physics.gravity.
   /// For example, 10 m across and 0 m up in 1 s gives 10 m/s horizontal and about 4.9 m/s up.
   /// </summary>
   public static Vector3 TrajectoryVelocity(Vector3 start, Vector3 target, float time)
   {
     Vector3 dir = target - start;                       // get target direction
    Vector3 horDir = new Vector3(dir.x, 0f, dir.z);     // get horizontal direction
    float height = dir.y;                         // get height difference
    float dist =  horDir.magnitude;                     // get horizontal distance

   // The vertical term adds half of g·t to the plain rise rate to cancel the fall from gravity.
   // time must be non-zero.
   float velUp = height / time + 0.5f * Physics.gravity.magnitude * time;
    float velDist = dist / time;

    // calulate initial velocity
    Vector3 result = horDir.normalized;   // get horizontal direction
    result *= velDist;       // multiply with needed velocity to ge there
    result.y = velUp;               // set vertical velocity
    return result;
  }

/// <summary>
/// Smooth out an array of Vector3 in ascending order.
/// Smoothness accepts a value from 0 to 1;
/// </summary>
public static Vector3[] SmoothCurve(Vector3[] source, float smoothness)
{
    //saturate smoothness to useful values
    if (smoothness > 1)
    {
        smoothness = 1;
    }

    List<Vector3> smoothArray;

    int sourceCount = source.Length;
    // Smoothness is rounded to a whole number, at least 1, so any value from 0 to 1 gives one
    // point per source point.
    int totalIterations = sourceCount * Mathf.Max(1, Mathf.RoundToInt(smoothness)) - 1;
    List<Vector3> resultingPath = new List<Vector3>(totalIterations);

    float iteratorStep = 0;

    // Each step evaluates one Bezier point with the de Casteljau method, using all source points
    // as control points at parameter i/totalIterations. The curve passes through the first and
    // last points only.
    for (int i = 0; i < totalIterations + 1; i++)
    {
        //iteratorStep is increased every iteration by a proportional value to smoothiness. 0 to 1.
        iteratorStep = Mathf.InverseLerp(0, totalIterations, i);
        
        // assign the source array to a temporal container
        smoothArray = new List<Vector3>(source);

        //Looping array
        for (int j = (sourceCount - 1); j > 0; j--)
        {
            //use the list iterator to get the single points vector3 linearly to add it up to the end result.
            for (int k = 0; k < j; k++)
            {
                // Blends each point toward the next one. After sourceCount-1 rounds, slot 0 holds
                // the curve point.
                smoothArray[k] = (1 - iteratorStep) * smoothArray[k] + iteratorStep * smoothArray[k + 1];
            }
        }
        // We get the very first element from the list each iteration. We don't care about the rest of the array.
        resultingPath.Add(smoothArray[0]);
    }

    return resultingPath.ToArray();
}

}
