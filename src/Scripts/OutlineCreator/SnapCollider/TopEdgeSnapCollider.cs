/*
 * Snaps a node onto the nearest top edge of a mesh collider. Start collects one edge from each
 * triangle that has two vertices above the mesh bounds centre. TrySnap moves those edges to world
 * space, picks the one nearest the node's anchor and sets the anchor there. It then turns the node
 * upright, with its right perpendicular to the edge. The edge list is created in Awake, so Awake
 * must run before Start fills it.
 */
using LORREDOR.Displayer.Layers;
using System.Collections.Generic;
using UnityEngine;
using DrawUtils = LORREDOR.Utils.DrawUtils;
using MathUtils = LORREDOR.Utils.MathUtils;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/TopEdgeSnapCollider")]
public class TopEdgeSnapCollider : SnapCollider
{
    List<MathUtils.Segment3> m_topEdges;

    public override void Awake()
    {
        base.Awake();
        m_topEdges = new List<MathUtils.Segment3>();
    }

    public override void Start()
    {
        base.Start();
        var collider = GetComponent<CustomMeshCollider>();
        if (collider == null)
        {
            Logger.LogError("Unable to find mesh collider! Destroying component.\n");
            Destroy(this);
            return;
        }

        var mesh = collider.Mesh;
        var vertices = mesh.vertices;
        var indices = mesh.triangles;
        Vector3 meshPos = mesh.bounds.center;
        // Indices are read in threes, one triangle at a time; the else-if chain keeps at most one
        // edge per triangle, even when all three vertices are above the centre.
        for (int i = 0; i < indices.Length; i += 3)
        {
            var vertex0 = vertices[indices[i]];
            var vertex1 = vertices[indices[i + 1]];
            var vertex2 = vertices[indices[i + 2]];
            float y0 = (vertex0 - meshPos).y;
            float y1 = (vertex1 - meshPos).y;
            float y2 = (vertex2 - meshPos).y;
            
            

            // weak condition (sadly, paper roll meshes have top at floor)
            if (y0 > 0 && y1 > 0) // 0 - 1
            {
                m_topEdges.Add(new MathUtils.Segment3(vertex0, vertex1));
            }
            else if (y1 > 0 && y2 > 0) // 1 - 2
            {
                m_topEdges.Add(new MathUtils.Segment3(vertex1, vertex2));
            }
            else if (y2 > 0 && y0 > 0) // 2 - 0
            {
                m_topEdges.Add(new MathUtils.Segment3(vertex2, vertex0));
            }
        }
    }

    public override bool TrySnap(Node effector)
    {
        // NB this will only work for convex shapes!
        Vector3 anchor = effector.GetAnchor();
        float minDistance = float.PositiveInfinity;
        Vector3 closestPoint = Vector3.zero;
        MathUtils.Segment3 snapSegment = null;
        for (int i = 0; i < m_topEdges.Count; i++)
        {
            var topEdge = m_topEdges[i];
            // Edges are stored in mesh space and turned into world space on each call, so they
            // follow the collider if it moves.
            topEdge = new MathUtils.Segment3(m_transform.TransformPoint(topEdge.P0), 
                                             m_transform.TransformPoint(topEdge.P1));
            DrawUtils.DrawLine(topEdge.P0, topEdge.P1, Color.red, true);
            Vector3 pointOnEdge = Vector3.zero;
            MathUtils.GetPoint3ClosestPointOnSegment3(anchor, topEdge, out pointOnEdge); 
            float distance = (pointOnEdge - anchor).sqrMagnitude;
            if (distance < minDistance)
            {
                minDistance = distance;
                closestPoint = pointOnEdge;
                snapSegment = topEdge;
            }
        }

        // With no edges, for instance when no triangle has two vertices above the centre,
        // snapSegment stays null and the node is left untouched.
        if (snapSegment == null)
        {
            return false;
        }

        effector.SetAnchor(closestPoint);
        
        Vector3 fromVector = effector.Transform.up;
        float angle = Vector3.Angle(fromVector, Vector3.up);
        Vector3 cross = Vector3.Cross(fromVector, Vector3.up);
        effector.Transform.Rotate(cross, angle, Space.World);

        // Crossing the edge direction with world up gives a horizontal vector perpendicular to the
        // edge, e.g. a direction along +x yields +z, which becomes the node's right.
        Vector3 snapSegmentTangent = Vector3.Cross(snapSegment.direction, Vector3.up);
        snapSegmentTangent.Normalize();
        Vector3 effectorRight = effector.Transform.right;
        angle = Vector3.Angle(effectorRight, snapSegmentTangent);
        cross = Vector3.Cross(effectorRight, snapSegmentTangent);
        effector.Transform.Rotate(cross, angle, Space.World);
        
        var item = effector as Item;
        if (item != null)
        {
            item.OnDropTopEdgeSnap(this.Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        return true;
    }
}
