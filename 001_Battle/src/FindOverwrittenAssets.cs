/*
 * Start builds a dictionary from encounter names to 32-character hexadecimal GUID strings, held
 * only in a local variable for the length of Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindOverwrittenAssets : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Dictionary.Add throws ArgumentException on a repeated key, so every encounter name must
        // be distinct, but values are not checked and may repeat.
        Dictionary<string, string> guidsByEncounter = new Dictionary<string, string>();
        guidsByEncounter.Add("EntryEncounter", "148116e3b21ec604a913250e38a98868");
        guidsByEncounter.Add("Everything","d59cd5d045c7cac40bce5360f4fe6a44");
        guidsByEncounter.Add("MuchoSlimeEncounter","488d10627de768744bffb7dd27bcfc99");
        guidsByEncounter.Add("MuchoSlimeEncounterHARD","c60a36986ea7e74439baf9c0e6b612cf");
        guidsByEncounter.Add("PlantEncounter1","c66bc8456999cf042a3699297bf2f3de");
        guidsByEncounter.Add("PlantEncounter2","cfefaf4a6d254fb48817492510661ac2");
        guidsByEncounter.Add("SlimeEncounter2","cc04ee1970f90d441b98608595274386");
        guidsByEncounter.Add("SlimeEncounter3","d519a24d2ee3fff44a0358863f17e0ff");
        guidsByEncounter.Add("SlimeEncounter4","2d833e48c50a8f944bcfe0b596ce0f73");
        guidsByEncounter.Add("SlimeFinalBoss","37afe0ba98504c04ba8c3f2ae36a17ff");
        guidsByEncounter.Add("SlimeMiniBossEncounter_HARD","2d833e48c50a8f944bcfe0b596ce0f73");
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
