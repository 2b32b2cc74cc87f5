/*
 * Adds a static Instance for each concrete screen type, set in Awake and otherwise found in the
 * scene on first access.
 */
using UnityEngine;

public abstract class AbstractScreen<T> : AbstractScreen where T : AbstractScreen<T>
{
   public static T Instance {
      get {
         if (instance == null)
            instance = FindObjectOfType<T>();

         return instance;
      }
   }

   private static T instance;

   protected override void Awake()
   {
      instance = this as T;
      base.Awake();
   }
}
