/*
 * Works like the base ray but treats a hit as a miss when the first collider's tag is in the
 * ignore list. A raycast reports only the nearest hit, so a listed object hides any wall behind
 * it.
 */
using System;
using UnityEngine;

public class NormalRayIgnore : NormalRay
{
    [SerializeField] private string[] ignoreTags;
    private System.Collections.Generic.HashSet<string> ignoreTagsSet;

    private void Awake()
    {
        // The set is built once in Awake so that each cast checks the tag with a single lookup.
        ignoreTagsSet = new System.Collections.Generic.HashSet<string>(ignoreTags);
    }

    public override void UpdateRay()
    {
        RaycastHit2D hit = Physics2D.Raycast(transform.position, -transform.up, rayLength, wallLayer);

        if (hit.collider != null)
        {
            if (ignoreTagsSet.Contains(hit.collider.gameObject.tag))
            {
                // On an ignored tag it returns before the hit data is written, so the previous
                // hit's gizmo and normal values stay.
                this.IsHit = false;
                return;
            }
            
            this.IsHit = true;
            gizmoStart = hit.point;
            gizmoDirection = hit.normal;
            parralelleDirection = new Vector2(-gizmoDirection.y, gizmoDirection.x);
            if (Vector2.Dot(parralelleDirection, -transform.up) < 0)
            {
                parralelleDirection *= -1;
            }
            parralelleStart = gizmoStart + gizmoDirection;
        }
        else
        {
            this.IsHit = false;
        }
    }
}
