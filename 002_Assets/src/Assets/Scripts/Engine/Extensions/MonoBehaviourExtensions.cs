using System;
using UnityEngine;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>
	/// Useful extension methods for both MonoBehaviours and GameObjects
	/// </summary>
	public static class ExtensionMethods{
		/// <summary>
		/// Invoke the method after a delay
		/// </summary>
		/// <param name="behaviour">Behaviour to call the invoke on</param>
		/// <param name="method">Method name to invoke</param>
		/// <param name="delay">Amount of seconds before invoke</param>
		/// <param name="options">An object parameter that is passed to the invoke method. If multiple parameters are needed, try using an array of objects</param>
		public static void SuperInvoke(this MonoBehaviour behaviour, string method, float delay, object options){
			// The coroutine is owned by this behaviour, so disabling or destroying its GameObject
			// stops it before the method is called.
			behaviour.StartCoroutine(Internal_SuperInvoke(behaviour,method,delay,options));
		}
		/// <summary>
		/// Invoke the action after a delay
		/// </summary>
		/// <param name="behaviour">Behaviour to call the invoke on</param>
		/// <param name="action">Action to invoke</param>
		/// <param name="delay">Amount of seconds before invoke</param>
		/// <param name="realtime">If true, the method doesn't use Time.timescale</param>
		public static void SuperInvoke(this MonoBehaviour behaviour, Action action, float delay, bool realtime = false){
			behaviour.StartCoroutine(Internal_SuperInvoke(behaviour,action,delay,realtime));
		}
		/// <summary>
		/// Invoke the action after a delay and return the coroutine that keeps track of the timer
		/// </summary>
		/// <param name="behaviour">Behaviour to call the invoke on</param>
		/// <param name="action">Action to invoke</param>
		/// <param name="delay">Amount of seconds before invoke</param>
		/// <param name="realtime">If true, the method doesn't use Time.timescale</param>
		public static Coroutine SuperInvokeWithCoroutine(this MonoBehaviour behaviour, Action action, float delay, bool realtime = false){
			return behaviour.StartCoroutine(Internal_SuperInvoke(behaviour,action,delay,realtime));
		}
		/// <summary>
		/// Invoke the action after a number of frames
		/// </summary>
		/// <param name="behaviour">Behaviour to call the invoke on</param>
		/// <param name="action">Action to invoke</param>
		/// <param name="framesDelay">How many frames to wait until invoking</param>
		public static void SuperInvoke(this MonoBehaviour behaviour, Action action, int framesDelay){
			behaviour.StartCoroutine(Internal_SuperInvoke(behaviour,action,framesDelay));
		}
		/// <summary>
		/// GetMethod with no binding flags finds only public methods, and throws if the name is
		/// overloaded. Invoke always passes exactly one argument, so the target must take exactly
		/// one parameter.
		/// </summary>
		static IEnumerator Internal_SuperInvoke(this MonoBehaviour behaviour, string method, float delay, object options){
			// With a delay of zero or less there is no yield before the call, so the method runs
			// inside StartCoroutine, before SuperInvoke returns.
			if(delay > 0)
				yield return new WaitForSeconds(delay);
			MethodInfo info = behaviour.GetType().GetMethod(method);
			if(info == null){
				Debug.LogError(behaviour.gameObject.name + " has no receiver for " + method,behaviour);
				yield break;
			}
			info.Invoke(behaviour,new object[]{options});
			yield return null;
		}
		/// <summary>
		/// WaitForSecondsRealtime ignores Time.timeScale. With a timeScale of 0, only the realtime
		/// branch ever finishes.
		/// </summary>
		static IEnumerator Internal_SuperInvoke(this MonoBehaviour behaviour, Action action, float delay, bool realtime){
			if(delay > 0){
				if(realtime == false)
					yield return new WaitForSeconds(delay);
				else yield return new WaitForSecondsRealtime(delay);
			}
			action();
			// Callers yielding on the Coroutine from SuperInvokeWithCoroutine resume one frame
			// after the action has run.
			yield return null;
		}
		static IEnumerator Internal_SuperInvoke(this MonoBehaviour behaviour, Action action, int framesDelay){
			// A framesDelay of 0 or less runs the action at once. A value of 2 runs it on the
			// second frame after the call.
			for(var i = 0; i < framesDelay;i++)
                yield return null;
			action(); 
			yield return null;
		}
		
		/// <summary>
		/// Retrieves the first component of type T in any of the gameObject's first child row
		/// </summary>
		public static T GetComponentInFirstChildRow <T> (this GameObject gameObject) where T : UnityEngine.Component{
			// Only direct children are checked, in sibling order, and grandchildren are never
			// searched. Returns null when there are no children or none has a T.
			T component = null;
			for (int i = 0; i < gameObject.transform.childCount; ++i){
				component = gameObject.transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					return component;
			}
			return component;
		}	
		/// <summary>
		/// Retrieves the first component of type T in any of the monobehaviour's gameobject first child row
		/// </summary>
		public static T GetComponentInFirstChildRow <T> (this MonoBehaviour behaviour) where T : UnityEngine.Component{
			T component = null;
			for (int i = 0; i < behaviour.transform.childCount; ++i){
				component = behaviour.transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					return component;
			}
			return component;
		}	
		/// <summary>
		/// Retrieves the first component of type T in any of the gameObject's transform first child row
		/// </summary>
		public static T GetComponentInFirstChildRow <T> (this Transform transform) where T : UnityEngine.Component{
			T component = null;
			for (int i = 0; i < transform.childCount; ++i){
				component = transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					return component;
			}
			return component;
		}	
		/// <summary>
		/// Retrieves every component of type T in any of the gameObject's first child row
		/// </summary>
		public static T[] GetComponentsInFirstChildRow <T> (this GameObject gameObject) where T : UnityEngine.Component{
			// Returns an empty array, not null, when no direct child has a T. Each child adds at
			// most its first T.
			List<T> components = new List<T> ();
			T component = null;
			for (int i = 0; i < gameObject.transform.childCount; ++i){
				component = gameObject.transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					components.Add (component);
			}
			return components.ToArray ();
		}	
		/// <summary>
		/// Retrieves every component of type T in any of the monobehaviour's gameObject's first child row
		/// </summary>
		public static T[] GetComponentsInFirstChildRow <T> (this MonoBehaviour behaviour) where T : UnityEngine.Component{
			List<T> components = new List<T> ();
			T component = null;
			for (int i = 0; i < behaviour.transform.childCount; ++i){
				component = behaviour.transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					components.Add (component);
			}
			return components.ToArray ();
		}	
		/// <summary>
		/// Retrieves every component of type T in any of the gameObject's transform first child row
		/// </summary>
		public static T[] GetComponentsInFirstChildRow <T> (this Transform transform) where T : UnityEngine.Component{
			List<T> components = new List<T> ();
			T component = null;
			for (int i = 0; i < transform.childCount; ++i){
				component = transform.GetChild(i).GetComponent<T> ();
				if (component != null)
					components.Add (component);
			}
			return components.ToArray ();
		}
		/// <summary>
		/// Retrieves a component from the MonoBehaviour or any of it's parent.
		/// Returns null if none could be found
		/// </summary>
		public static T GetFirstComponentInParent<T>(this MonoBehaviour behaviour) where T : UnityEngine.Component{
			// Checks the behaviour's own object first, then each ancestor up to the root, and
			// stops at the first match.
			T result = null;
			result = behaviour.GetComponent<T>();
			if(result == null){
				for(Transform trans = behaviour.transform.parent;trans != null;trans = trans.parent){
					result = trans.GetComponent<T>();
					if(result != null)
						break;
				}
			}
			return result;
		}
		/// <summary>
		/// Retrieves a component from the transform or any of it's parent.
		/// Returns null if none could be found
		/// </summary>
		public static T GetFirstComponentInParent <T> (this Transform transform) where T : UnityEngine.Component{
			T result= null;
			result= transform.GetComponent<T> ();
			if (result == null) {
				for (Transform trans = transform.parent; trans != null; trans = trans.parent) {
					result = trans.GetComponent<T>();
					if (result != null)
						break;
				}
			}
			return result;
		}

        /// <summary>
        /// Points the camera to look at the game object
        /// </summary>
        public static void FocusOnObject (this Camera cam, GameObject obj, Vector3 lookDir) {
            // This tiny box at the object's pivot is used only when no enabled, active renderer is
            // found in the hierarchy.
            Bounds bounds = new Bounds (obj.transform.position, Vector3.one * 0.01f);
            bool boundsBool = true;
            foreach (Renderer child in obj.GetComponentsInChildren<Renderer> ()) {
                if (child.enabled && child.gameObject.activeInHierarchy) {
                    Bounds childBounds = child.bounds;
                    childBounds.size.Scale (child.transform.lossyScale);
                    if (boundsBool) {
                        bounds = childBounds;
                        boundsBool = false;
                    }
                    else {
                        bounds.Encapsulate (childBounds);
                    }
                }
            }
            Vector3 size = bounds.size;
            // Distance scales the bounds diagonal by 0.4 over tan of half the vertical field of
            // view. A diagonal of 10 with a 60 degree field of view gives 10 * 0.4 / 0.577, about
            // 6.93.
            float dist = size.magnitude * 0.4f / Mathf.Tan (cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // lookDir is in the object's local space, so the object's rotation and scale affect
            // it. It is normalized, so only its direction matters.
            cam.transform.position = bounds.center + obj.transform.TransformVector (lookDir).normalized * dist;
            cam.transform.LookAt (bounds.center);
        }

		/// <summary>
		/// Returns the name of every set layer followed by a space, including a trailing space. A
		/// mask of 0 gives an empty string.
		/// </summary>
		public static string ToNames(this LayerMask mask) {
     		string names = "";
     		for ( int i = 0; i < 32; i++ ) {
        		 // At i = 31 the shift gives int.MinValue. The equality test still holds because
        		 // both sides carry the same single bit.
        		 int shift = 1 << i;
         		if ( (mask & shift ) == shift ) {
              		    names += LayerMask.LayerToName(i) + " ";
        		 }
     		}
     		return names;
		}
	}


}//End of namespace
