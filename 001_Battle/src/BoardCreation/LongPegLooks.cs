// The board builder's part of a long peg: the looks that LongPeg.Initialize and SetMaterials hand it.
using UnityEngine;

namespace BoardCreation
{
    /// <summary>
    /// The board builder's part of a long peg: hands the peg its colours, special-peg sprites and
    /// materials when it wakes, through LongPeg.Initialize and SetMaterials.
    /// </summary>
    [RequireComponent(typeof(LongPeg))]
    public class LongPegLooks : MonoBehaviour
    {
        [SerializeField] private float _timeToDisappear = 0.5f;
        [SerializeField] private LongPeg.LongPegColors _colors;
        [SerializeField] private Sprite _resetSprite;
        [SerializeField] private Sprite _critSprite;
        [SerializeField] private Material _activeMaterial;
        [SerializeField] private Material _refreshMaterial;
        [SerializeField] private Material _critMaterial;
        [SerializeField] private Material _destroyedMaterial;

        private void Awake()
        {
            LongPeg peg = GetComponent<LongPeg>();
            peg.Initialize(_timeToDisappear, _colors, _resetSprite, _critSprite);
            peg.SetMaterials(_activeMaterial, _refreshMaterial, _critMaterial, _destroyedMaterial);
        }
    }
}
