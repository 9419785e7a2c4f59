/*
 * Deactivates its own GameObject in the first frame the Animator's base layer is in a state named
 * SetInvis.
 */
using UnityEngine;

public class HideAfterAnim : MonoBehaviour
{
    Animator _anim;
    void Start()
    {
        _anim = GetComponent<Animator>();
    }

    void Update()
    {
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("SetInvis"))
        {
            transform.gameObject.SetActive(false);
        }
    }
}
