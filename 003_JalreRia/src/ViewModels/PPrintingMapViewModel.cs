/*
 * Inherits all behaviour from PThematicMapViewModel and adds none of its own.
 */
namespace JalreRia.ViewModels
{
    public class PPrintingMapViewModel : PThematicMapViewModel
    {
        public PPrintingMapViewModel()
        {
        }
    }
}
