/*
 * One logged API call. Its type and entity type are held as ids, of the kind ListManager's
 * shortcode maps give, with the entity's id and name, details, an attempt count and processing
 * times.
 */
using System;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class SystemApiCallLog
    {
        public string SystemApiCallLogId { get; set; }
        public string SystemApiCallTypeId { get; set; }
        public string SystemApiCallEntityTypeId { get; set; }
        public string EntityId { get; set; }
        public string EntityName { get; set; }
        public string Details { get; set; }
        public int AttemptsCount { get; set; }
        public DateTime DateProcessed { get; set; }
        public DateTime DateProcessLastAttempted { get; set; }
    }
}
