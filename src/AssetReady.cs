using UnityEngine;

/// <summary>
/// Called with an asset once it has been fetched.
/// </summary>
public delegate void AssetReady(GameObject asset);
