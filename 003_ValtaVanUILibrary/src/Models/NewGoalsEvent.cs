/*
 * Carries a LogGoals value as the payload of an event object.
 */
using ValtaVan.Models.Hash;
using ValtaVan.Models.Logging;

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
