namespace GalsaNia.Core.DataBinding
{
    /// <summary>
    /// Marks view-model classes.
    /// </summary>
    public interface IViewModel
    {
    }
}
