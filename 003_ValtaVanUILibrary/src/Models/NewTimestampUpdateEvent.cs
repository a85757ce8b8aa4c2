/*
 * Carries a TimestampAndVersion value as the payload of an event object.
 */
using ValtaVan.Models.Hash;

namespace ValtaVan.UILibrary.Models
{
    public class NewTimestampUpdateEvent
    {
        public TimestampAndVersion Timestamp { get; set; }
        public NewTimestampUpdateEvent()
        {
                
        }
    }
}
