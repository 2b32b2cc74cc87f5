// Stand-in for Spine's Unity components (Spine.Unity: SkeletonRenderer, SkeletonAnimation). Nothing
// is drawn; SkeletonAnimation drives its AnimationState (see Spine/AnimationState.cs) with the frame
// time. SkeletonAnimator is not here: its Translator.Animator returns UnityEngine.Animator, which is
// another part of the engine stand-in.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        Skeleton skeletonValue;

        public Skeleton skeleton => skeletonValue ?? (skeletonValue = new Skeleton());
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        AnimationState state;

        public AnimationState AnimationState => state ?? (state = new AnimationState());

        public void Update(float deltaTime)
        {
            AnimationState.Update(deltaTime);
            AnimationState.Apply(skeleton);
        }

        void Update()
        {
            Update(Time.deltaTime);
        }
    }
}
