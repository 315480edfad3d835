/// <summary>
/// Called with the AnimationComponent whose rig was just built.
/// </summary>
public delegate void ActorPrefabCreatedCallback(AnimationComponent anim);
