namespace Telvevan.Core
{
    /// <summary>
    /// Gives the services registered with the program.
    /// </summary>
    public interface IServiceContainer
    {
        T Resolve<T>(params NamedParameter[] parameters);
        bool TryResolveNamed<T>(string name, out T service) where T : class;
    }

    /// <summary>
    /// A constructor argument given by its parameter name.
    /// </summary>
    public class NamedParameter
    {
        public NamedParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
