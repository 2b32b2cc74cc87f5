using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents an asset that abstracts the instantiation of IOrderedAssets to their appropriate instances
///  by simply storing their reference.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Asset Orderer", order = 200)]
public class AssetOrderer : ScriptableObject
{
    /// <summary>
    /// Holds the references in list order; readers sort by AssetOrderIndex.
    /// </summary>
    [SerializeField]
    public List<UnityEngine.Object> Assets;
}
