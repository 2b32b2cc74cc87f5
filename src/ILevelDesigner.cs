/*
 * Level designer contract: its transform and game object, plus settable section and container
 * references.
 */
using UnityEngine;

public interface ILevelDesigner {

  #region Monobehaviour Implement

  /// <summary>
  /// Lowercase transform and gameObject match MonoBehaviour's own properties, so a MonoBehaviour
  /// implementer satisfies them through its inherited members.
  /// </summary>
  Transform transform { get; }
  GameObject gameObject { get; }
  
  #endregion
  
  LevelChunkSection MainSection { get; set; }

  LevelChunkSection BoulderSection { get; set; }

  FiresContainer FiresContainer { get; set; }

  LandmarksContainer LandmarksContainer { get; set; }
}
