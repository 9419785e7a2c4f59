using UnityEngine;
using UnityEngine.UI;

public class UpdateEnemiesKilledText : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Needs an object tagged Stats carrying a StatsController when this starts; the count is
        // read once, not updated afterwards.
        GetComponent<Text>().text = "Enemies Killed: " + GameObject.FindGameObjectWithTag("Stats").GetComponent<StatsController>().NumEnemiesKilled;
    }
}
