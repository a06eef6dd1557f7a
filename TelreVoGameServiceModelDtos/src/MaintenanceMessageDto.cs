/*
 * A maintenance window with string start and end dates and a message dictionary keyed by string.
 */
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class MaintenanceMessageDto
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public Dictionary<string, string> Message { get; set; }
    }
}
