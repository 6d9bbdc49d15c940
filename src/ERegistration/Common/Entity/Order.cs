/*
 * An order header and its lines. Lines starts as an empty list, and since it is a List,
 * DataProviderBase's column mapping skips it.
 */
using System;
using System.Collections.Generic;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Order
    {
        public string OrderId { get; set; }
        public string PatientId { get; set; }
        public string OrderNumber { get; set; }
        public DateTime DispatchDate { get; set; }
        public List<OrderLine> Lines { get; set; }

        public Order()
        {
            Lines = new List<OrderLine>();
        }
    }
}
