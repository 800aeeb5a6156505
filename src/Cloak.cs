/*
 * Draws a trailing cloak as a LineRenderer strung through a chain of CloakPart nodes. Each frame
 * the root follows the head bone of a Spine skeleton and mirrors with its facing, while the
 * detached nodes trail behind (each CloakPart eases toward its parent). SetLength chooses how many
 * nodes are used and the tail width; points past that count are stacked on the last used node.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class Cloak : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public CloakPart[] nodes;
    public SpriteRenderer cloakSprite;
    public float z;
    public int length;

    /// <summary>
    /// Scales the vertical gap between nodes and both line widths.
    /// </summary>
    public float lengthMultiplier = 1;

    public bool lockCloakSide;

    public SkeletonAnimation anim;
	// Use this for initialization
	void Start ()
    {
        for (int i = 1; i < nodes.Length; i++)
        {
            // Each node past the root hangs 0.1 units times lengthMultiplier below its parent,
            // nudged 0.02 units sideways.
            nodes[i].offset = new Vector3(0.02f, -0.1f * lengthMultiplier, nodes[i].offset.z);
            // Nodes are detached from the hierarchy so they lag behind the root instead of moving
            // rigidly with it.
            nodes[i].transform.SetParent(null);
            nodes[i].cloak = transform;
        }

        cloakSprite = nodes[0].GetComponent<SpriteRenderer>();
        cloakSprite.transform.localScale = new Vector3(0.19f, 0.19f, 0.19f);
	}
	
	// Update is called once per frame
	void Update () {
        if(anim != null)
        {
            int side = 1;
            // Facing counts as left when the skeleton is flipped or its root bone is scaled
            // negatively.
            if (anim.skeleton.FlipX || anim.skeleton.RootBone.ScaleX < 0)
            {
                side = -1;
            }

            transform.localScale = new Vector3(side, 1, 1);
            Bone headBone = anim.skeleton.FindBone("Head");
            // Head bone coordinates are skeleton-local, so they are converted to world space
            // through the animation's transform, with a small offset behind and below the head.
            transform.position = anim.gameObject.transform.TransformPoint(new Vector3(headBone.WorldX - 0.05f * side, headBone.WorldY - 0.1f, 0));
        }

        for (int i = 0; i < nodes.Length; i++)
        {
            int p = i;
            // Points beyond length all reuse node length, e.g. with length 6 and ten nodes, points
            // 7 to 9 collapse onto node 6.
            if (i > length)
                p = length;
            Vector3 tempPosition = nodes[p].transform.position;
            tempPosition = new Vector3(tempPosition.x, tempPosition.y, z);
            lineRenderer.SetPosition(i, tempPosition);
        }
    }

    /// <summary>
    /// 1 uses six nodes, 2 uses eight, any other value nine; the start width stays 0.26 times
    /// lengthMultiplier while the end width changes.
    /// </summary>
    public void SetLength(int length)
    {
        if(length == 1)
        {
            this.length = 6;
            lineRenderer.SetWidth(lengthMultiplier * 0.26f, lengthMultiplier * 1f / 2);
        }
        else if (length == 2)
        {
            lineRenderer.SetWidth(lengthMultiplier * 0.26f, lengthMultiplier * 1f/3);
            this.length = 8;
        }
        else
        {
            this.length = 9;
            lineRenderer.SetWidth(lengthMultiplier * 0.26f, lengthMultiplier * 1f/1.5f);
        }
    }
}
