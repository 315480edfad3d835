/// <summary>
/// Called with the bundle once its Load has run.
/// </summary>
public delegate void BundleLoaded(CompositeBundle bundle);
