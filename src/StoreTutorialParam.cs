using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The free shop of the tutorial: its categories, each with the packages it offers.
/// </summary>
[Serializable]
public class StoreTutorialParam : GameParamBase
{
    [SerializeField] private List<SharedTypes.TutorialShop.Category> _categories = new List<SharedTypes.TutorialShop.Category>();

    public ReadOnlyCollection<SharedTypes.TutorialShop.Category> categories { get { return _categories.AsReadOnly(); } }

    public override void tryValidate()
    {
        if (_categories == null)
        {
            _categories = new List<SharedTypes.TutorialShop.Category>();
            errorCount++;
        }
    }
}
