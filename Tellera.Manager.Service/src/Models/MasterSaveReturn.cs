/*
 * Result of a save, holding an ID, grid data text and an error message.
 */
namespace Tellera.Manager.Service.Models
{
    public class MasterSaveReturn
    {
        public int ID { get; set; }
        public string griddata { get; set; }
        public string Error { get; set; }
        public bool HasError
        {
            get
            {
                // True exactly when Error is neither null nor empty, so "" gives false.
                return !string.IsNullOrEmpty(Error);
            }
            set
            {
                
            }
        }
    }
}
