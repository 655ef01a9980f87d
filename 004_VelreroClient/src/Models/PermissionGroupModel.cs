/*
 * Pairs a permission group name with a selection flag that starts unselected.
 */
namespace Velrero.Client.Models
{
   public class PermissionGroupModel
    {
        public string Name { get; set; } = "";
        public bool IsSelected { get; set; }

        public PermissionGroupModel() { }
    }
}
