/*
 * Cycles a growing prefix of the objects on, from none to all, stepping once per interval.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class FireworkMovement : MonoBehaviour
    {
        public GameObject[] gameObjects;
        public float timeBetweenToggle = 0.8f;
        public int prevActiveIndex = 0;

        private void Update()
        {
            // Ranges -1 to Length-1; three objects at 0.8 s and time 1.7 give floor 2, 2 % 4 = 2,
            // index 1.
            int index = Mathf.FloorToInt(Time.time / timeBetweenToggle) % (gameObjects.Length + 1) - 1;

            if (index != prevActiveIndex)
            {
                ToggleGameObjects(index);
                prevActiveIndex = index;
            }
        }

        private void ToggleGameObjects(int index)
        {
            for (int i = 0; i < gameObjects.Length; i++)
            {
                gameObjects[i].SetActive(i <= index);
            }
        }
    }
}
