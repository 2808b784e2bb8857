/// <summary>
/// Lazily creates one ResourceManager for the "ElveRen.Library.Resources" resources in this class's
/// assembly on first request and caches it in a static field without locking; the culture is only
/// stored and returned here, never applied by this class.
/// </summary>
internal class Resources2
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (ReferenceEquals(resourceMan, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(@"ElveRen.Library.Resources", typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }
}
