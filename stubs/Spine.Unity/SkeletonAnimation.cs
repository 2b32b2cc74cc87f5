// Stand-in for Spine's Unity components (Spine.Unity: SkeletonRenderer, SkeletonAnimation,
// SkeletonAnimator). Nothing is drawn; SkeletonAnimation.Update(float) hands the time to its
// AnimationState (see Spine/AnimationState.cs); SkeletonAnimator hands its Animator on.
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
    }
}

namespace Spine.Unity
{
    // Drives a skeleton from a Mecanim Animator; the Animator keeps its parameters (see Animation.cs).
    public class SkeletonAnimator : SkeletonRenderer
    {
        MecanimTranslator translator;

        public MecanimTranslator Translator => translator ?? (translator = new MecanimTranslator { Animator = GetComponent<Animator>() ?? gameObject.AddComponent<Animator>() });

        public class MecanimTranslator
        {
            public Animator Animator { get; internal set; }
        }
    }
}
