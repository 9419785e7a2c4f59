/*
 * Gathers every component of type T found under the root objects of the active scene only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeglinUtils
{
    public static class SceneUtils
    {
        //Allows finding things that exist as components on GameObjects in the scene
        public static List<T> Find<T>()
        {
            List<T> list = new List<T>();
            Scene activeScene = SceneManager.GetActiveScene();
            foreach (GameObject gameObject in activeScene.GetRootGameObjects())
            {
                // By default GetComponentsInChildren skips inactive objects, so components on
                // disabled objects are left out.
                T[] componentsInChildren = gameObject.GetComponentsInChildren<T>();
                list.AddRange(componentsInChildren);
            }
            return list;
        }
    }
}
