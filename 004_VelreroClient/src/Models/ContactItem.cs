/*
 * Holds a contact's name and department, plus a disabled flag a view can show as dimming.
 */
using System.Text.Json.Serialization;

namespace Velrero.Client.Models
{
    public class ContactItem
    {
        public string Name { get; set; } = "";
        public string Department { get; set; } = "";
        public bool Disabled { get; set; }

        /// <summary>
        /// Disabled contacts get 0.4, and all others get full opacity.
        /// </summary>
        public double Opacity => Disabled ? 0.4 : 1.0;

        public ContactItem() { }
    }
}
