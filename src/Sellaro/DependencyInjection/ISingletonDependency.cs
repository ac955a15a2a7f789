namespace Sellaro.DependencyInjection
{
    /// <summary>
    /// Marks a service that is registered once for the whole application.
    /// </summary>
    public interface ISingletonDependency
    {
    }
}
