/*
 * One back-stack entry: a page type and its navigation argument, replayed when going back.
 */
using System;

namespace Ralmefen.SafeId.Authenticator.Mc.Models
{
    public class ViewStackItem
    {
        public Type Type { get; set; }
        public Object Obj { get; set; }
    }
}
