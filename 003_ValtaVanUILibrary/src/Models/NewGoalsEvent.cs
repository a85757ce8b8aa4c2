using ValtaVan.Models.Hash;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Users;

namespace ValtaVan.UILibrary.Models
{
    public class NewGoalsEvent
    {
        public LogGoals LogGoals { get; set; }
        public NewGoalsEvent()
        {
                
        }
    }
}
