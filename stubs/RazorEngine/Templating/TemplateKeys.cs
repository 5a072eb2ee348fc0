// Stands in for RazorEngine.Templating's keys, sources and template manager contract.
namespace RazorEngine.Templating
{
    public enum ResolveType
    {
        Global,
        Include,
        Layout
    }

    /// <summary>
    /// RazorEngine's ITemplateKey also requires GetUniqueKeyString; this stub interface does not.
    /// </summary>
    public interface ITemplateKey
    {
        string Name { get; }
        ResolveType TemplateType { get; }
        ITemplateKey Context { get; }
    }

    public class NameOnlyTemplateKey : ITemplateKey
    {
        public NameOnlyTemplateKey(string Name, ResolveType ResolveType, ITemplateKey Context)
        {
            this.Name = Name;
            TemplateType = ResolveType;
            this.Context = Context;
        }

        public string Name { get; }
        public ResolveType TemplateType { get; }
        public ITemplateKey Context { get; }

        public override bool Equals(object Other)
        {
            return Other is NameOnlyTemplateKey Key && Key.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
    }

    public interface ITemplateSource
    {
        string Template { get; }
    }

    public class LoadedTemplateSource : ITemplateSource
    {
        public LoadedTemplateSource(string Template)
        {
            this.Template = Template;
        }

        public string Template { get; }
    }

    public interface ITemplateManager
    {
        ITemplateSource Resolve(ITemplateKey Key);
        ITemplateKey GetKey(string Name, ResolveType ResolveType, ITemplateKey Context);
        void AddDynamic(ITemplateKey Key, ITemplateSource Source);
    }
}
