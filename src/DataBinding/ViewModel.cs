/*
 * An abstract base with no members that view model classes derive from to implement IViewModel.
 */
namespace GalsaNia.Core.DataBinding
{
    public abstract class ViewModel : IViewModel
    {
        protected ViewModel() : base()
        {

        }
    }
}
