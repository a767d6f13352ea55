/*
 * Declares an empty view-model class whose only member is a parameterless constructor.
 */
namespace Landezo.WirelessHART_Ethernet_Configurator.TreeView.TextSearchControl.ViewModel
{
    public class FamilyTreeViewModel_XXX
    {
        #region Constructors
        public FamilyTreeViewModel_XXX()
        {
        }

        #endregion
    }
}
