/*
 * Adds an empty public constructor to the partial user settings class.
 */
namespace Galrilix.DataService.Properties
{
    internal sealed partial class Settings {
        
        public Settings() {
        }
    }
    
}
