/*
 * Path geometry helpers: one finds the closest point on a polyline given as a point list, the
 * others sum corner-to-corner distances along a NavMeshPath.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathHelper
{
    public static Vector3 FindNearestPointOnPath( List<Vector3> path, Vector3 point, out int index )
    {
        var nearestPoint = Vector3.zero;
        var bestDist = float.MaxValue;

        index = 0;

        // Each segment joins points i and i+1, so a path with fewer than two points skips the loop
        // and returns zero with index 0.
        for ( int i = 0; i < path.Count - 1; i++ )
        {
            bool t;
            var d = Util.DistanceToSegment( point, path[ i ], path[ i + 1 ], out t );

            // Squared lengths avoid square roots, and strict less-than keeps the earliest segment
            // when two tie.
            if ( d.sqrMagnitude < bestDist )
            {
                // The call's result is used as the offset from the segment to the query point, so
                // subtracting it gives the nearest point.
                nearestPoint = point - d;
                index = i;

                bestDist = d.sqrMagnitude;
            }
        }

        return nearestPoint;
    }

    public static float GetPathLength( NavMeshPath path )
    {
        return GetPathLength( path, 0 );
    }

    public static float GetPathLength( NavMeshPath path, int startIndex )
    {
        float length = 0.0f;
        // Corners (0,0,0), (3,4,0), (3,4,2) from index 0 give 5 + 2 = 7.
        for ( int i = startIndex; i < path.corners.Length - 1; ++i )
        {
            length += ( path.corners[i + 1] - path.corners[i] ).magnitude;
        }
        return length;
    }
}
