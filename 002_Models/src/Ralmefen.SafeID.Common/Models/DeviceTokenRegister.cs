/*
 * Carries a list of Guid ids, the same type as Token.Id.
 */
using System;
using System.Collections.Generic;

namespace Ralmefen.SafeID.Common.Models
{
    public class DeviceTokenRegister
    {
        public List<Guid> Ids { get; set; }
    }
}
