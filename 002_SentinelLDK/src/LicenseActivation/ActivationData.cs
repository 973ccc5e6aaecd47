/*
 * Holds a product key, a key ID and an activation time as settable properties.
 */
using System;

namespace LicenseActivation
{
    public class ActivationData
    {
        public string ProductKey { get; set; }
        public string KeyId { get; set; }
        public DateTime ActivatedOn { get; set; }
        public ActivationData(){}
    }
}
