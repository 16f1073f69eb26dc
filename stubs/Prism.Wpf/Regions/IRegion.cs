// Small working replacement for Prism: a named place in a view that shows one of its views.
namespace Prism.Regions
{
    public interface IRegion
    {
        /// <summary>Adds the view; the first view added to a region without active view is shown.</summary>
        void Add(object view);

        void Activate(object view);

        void Deactivate(object view);
    }
}
