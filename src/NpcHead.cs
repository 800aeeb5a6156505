/*
 * Pins this object 0.1 units above the Spine skeleton's Head bone, converted to world space, and
 * mirrors it whenever the skeleton is flipped or its root bone has negative x scale.
 */
using Spine.Unity;
using UnityEngine;

public class NpcHead : MonoBehaviour
{

    public SkeletonAnimation anim;

    private void Update()
    {
        if (anim != null)
        {
            int side = 1;
            if (anim.skeleton.flipX)
            {
                side = -1;
            }
            else if (anim.skeleton.RootBone.scaleX < 0)
            {
                side = -1;
            }
            transform.localScale = new Vector3(side, 1, 1);
            Spine.Bone head = anim.skeleton.FindBone("Head");
            transform.position = anim.gameObject.transform.TransformPoint(new Vector3(head.worldX, head.worldY + .1f, 0));
        }
    }

}
