// Stand-in for I2 Localization's LocalizationParamsManager: named values for the {[NAME]} placeholders of the texts on its object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Unlike I2's class, this has no global option that adds the manager to
    /// LocalizationManager.ParamManagers on enable; here only the host can put one there.
    /// </summary>
    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        internal class Param
        {
            public string Name;
            public string Value;
        }

        // Serialized so the values baked into a prefab survive Instantiate.
        [SerializeField]
        private List<Param> _Params = new List<Param>();

        public string GetParameterValue(string Param)
        {
            foreach (Param p in _Params)
            {
                if (p.Name == Param) return p.Value;
            }
            return null;
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            Param entry = _Params.Find(p => p.Name == ParamName);
            if (entry == null)
            {
                entry = new Param { Name = ParamName };
                _Params.Add(entry);
            }
            bool changed = entry.Value != ParamValue;
            entry.Value = ParamValue;
            if (!changed || !localize) return;
            if (LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.LocalizeAll();
                return;
            }
            foreach (Localize l in GetComponents<Localize>()) l.OnLocalize();
        }
    }
}
