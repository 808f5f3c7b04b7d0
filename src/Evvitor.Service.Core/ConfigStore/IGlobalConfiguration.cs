namespace Evvitor.Service.Core.ConfigStore
{
    /// <summary>
    /// The starting point that storage extensions such as UseSqlServerStorage build on.
    /// </summary>
    public interface IGlobalConfiguration
    {
    }

    /// <summary>
    /// A configuration that holds the store it built.
    /// </summary>
    public interface IGlobalConfiguration<out T> : IGlobalConfiguration where T : IConfigStore
    {
        T ConfigStore { get; }
    }
}
