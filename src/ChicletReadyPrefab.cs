/*
 * Handler taking a chiclet game object and its animation component.
 */
using UnityEngine;

public delegate void ChicletReadyPrefab(GameObject chicletPrefab, AnimationComponent ac);
